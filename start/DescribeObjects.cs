// What `show` prints of the Objects job's components.
using System.Collections.Generic;
using System.Linq;
using Jam;
using UnityEngine;
using UnityEngine.AI;

public static partial class Describe
{
    /// <summary>
    /// The first matching arm wins, so any Renderer, including one on a biscuit, prints only its
    /// materials, and a missing material prints as "none".
    /// </summary>
    public static string Objects(Component c) => c switch
    {
        ComboManager combo => $"score {Scenes.Score.points}, combo {combo.Combo}",
        Biscuit b => $"biscuit worth {b.Value}{(b.isSpecial ? ", special" : "")}",
        DogController dog => DogLine(dog),
        Renderer r => "materials " + string.Join(", ", r.sharedMaterials.Select(m => m == null ? "none" : m.name)),
        BezierGroundSpawner s => $"spawned {s.prefabSets.Sum(p => p.container == null ? 0 : p.container.childCount)} objects",
        _ => null,
    };

    static string DogLine(DogController dog)
    {
        var agent = dog.GetComponent<NavMeshAgent>();
        // Destroyed entries compare equal to null and are dropped, and DefaultIfEmpty makes an
        // empty list print "none".
        var near = Host.Get<List<Transform>>(dog, "dogsInRange").Where(t => t != null).Select(t => t.name);
        // A dog whose agent has no path prints "standing".
        return $"dog {Host.Get<object>(dog, "dogPersonality")}, " +
               (agent.hasPath ? $"heading to {agent.pathEndPosition}" : "standing") +
               $", in range: {string.Join(", ", near.DefaultIfEmpty("none"))}";
    }
}
