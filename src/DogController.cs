/*
 * Moves an NPC dog with its NavMeshAgent according to its personality. Trigger enter and exit keep
 * dogsInRange listing nearby objects tagged Dog or Player, and Process checks that list every
 * frame. While the list is empty, an Idle coroutine wanders. Once anything is in range, Idle is
 * stopped, the agent switches to triggeredSpeed, and the personality routine runs to completion
 * before the list is checked again. Aggressive and Playful dogs follow one random target for a
 * while, and Timid dogs flee the nearest one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jam;
using UnityEngine;
using UnityEngine.AI;

public class DogController : NPCController
{
    [SerializeField] private List<Transform> dogsInRange = new List<Transform>();
    
    private enum DogPersonality
    {
        Aggressive,
        Timid,
        Playful
    }

    private bool isPlayerInRange;
    private Coroutine idleCoroutine;
    
    [SerializeField] private DogPersonality dogPersonality;
    
    private float distanceBetweenPlayer;
    private bool isTriggered;

    [SerializeField]
    private float approachingDistance;
    [SerializeField]
    private float triggeredSpeed;

    void OnTriggerEnter(Collider other)
    {
        Debug.Log(other.tag);
        if (other.CompareTag("Dog") || other.CompareTag("Player"))
        {
            dogsInRange.Add(other.transform);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Dog") || other.CompareTag("Player"))
        {
            dogsInRange.Remove(other.transform);
        }
    }

    void Start()
    {
        StartCoroutine(Process());
    }

    protected override IEnumerator Process()
    {
        while (true)
        {
            
            if (dogsInRange.Count > 0)
            {
                navMeshAgent.speed = triggeredSpeed;
                if (idleCoroutine != null)
                {
                    StopCoroutine(idleCoroutine);
                }
                idleCoroutine = null;
                
                switch (dogPersonality)
                {
                    case DogPersonality.Aggressive:
                        // Yielding the nested IEnumerator makes Process wait until that routine
                        // finishes. Idle, by contrast, runs as its own coroutine so that it can be
                        // stopped.
                        yield return Aggresive();
                        break;
                    case DogPersonality.Timid:
                        yield return Scared();
                        break;
                    case DogPersonality.Playful:
                        yield return Curiosity();
                        break;
                    
                }
            }
            else if (idleCoroutine == null)
            {
                navMeshAgent.speed = speed;
                navMeshAgent.stoppingDistance = 0;
                idleCoroutine = StartCoroutine(Idle());
            }
            yield return null;
        }
    }

    IEnumerator Curiosity()
    {
        var target = dogsInRange[Random.Range(0, dogsInRange.Count)];
        navMeshAgent.stoppingDistance = approachingDistance;
        // Integer Random.Range excludes the maximum, so the chase lasts 4 to 9 seconds; the
        // Aggressive version lasts 6 to 11.
        var triggerTime = Random.Range(4, 10);
        for (float timer = 0; timer < triggerTime; timer += Time.deltaTime)
        {
            // The destination is reset only when the path end no longer matches the target, so a
            // target that stays still is not repathed every frame.
            if (navMeshAgent.pathEndPosition != target.position)
            {
                navMeshAgent.SetDestination(target.position);
            }
            yield return null;
        }
        // Dropping the target lets Process pick another one or fall back to Idle. OnTriggerEnter
        // adds it again only after it leaves and re-enters the trigger.
        dogsInRange.Remove(target);
    }
    
    IEnumerator Aggresive()
    {
        var target = dogsInRange[Random.Range(0, dogsInRange.Count)];
        navMeshAgent.stoppingDistance = approachingDistance;
        var triggerTime = Random.Range(6, 12);
        for (float timer = 0; timer < triggerTime; timer += Time.deltaTime)
        {
            if (navMeshAgent.pathEndPosition != target.position)
            {
                navMeshAgent.SetDestination(target.position);
            }
            yield return null;
        }
        dogsInRange.Remove(target);
    }
    
    IEnumerator Scared()
    {
        // Keeps fleeing until the list empties, which happens only through OnTriggerExit because
        // this routine never removes entries.
        while (dogsInRange.Count > 0)
        {
            var rayAngle = 45f*Mathf.Deg2Rad;
            var point = 0f;
            var closestDog = dogsInRange.OrderBy(d => Vector3.Distance(d.position, transform.position)).First();
            List<Vector3> potentialWaypoints = new List<Vector3>();
            float waypointDistance = 5f;
            // Samples 8 directions 45 degrees apart on a 5-unit circle, keeping each point that
            // snaps to the Walkable area within 3 units.
            for (int i = 0; i < 8; i++)
            {
                Vector3 directionPoint = new Vector3(Mathf.Cos(point), 0, Mathf.Sin(point));
                if (NavMesh.SamplePosition(transform.position + directionPoint * waypointDistance, out var hit, 3f, 1 << NavMesh.GetAreaFromName("Walkable")))
                {
                    potentialWaypoints.Add(hit.position);
                }
                point += rayAngle;
            }

            var _foundPoint = false;
            while (!_foundPoint && potentialWaypoints.Count > 0)
            {
                // Tries candidates from farthest to nearest from the closest dog and discards any
                // without a complete path, so the dog heads for the farthest reachable point.
                var bestPoint = potentialWaypoints.OrderByDescending(p => Vector3.Distance(p, closestDog.position)).First();
                var path = new NavMeshPath();
                navMeshAgent.CalculatePath(bestPoint, path);
                if (path.status == NavMeshPathStatus.PathComplete)
                {
                    _foundPoint = true;
                    navMeshAgent.SetDestination(bestPoint);
                }
                else
                {
                    potentialWaypoints.Remove(bestPoint);
                }
            }

            yield return new WaitUntil(() => navMeshAgent.remainingDistance < 0.1f);
        }
    }
    
    private IEnumerator Idle()
    {
        while (true)
        {
            // Integer Range(0,3) yields 0, 1 or 2, so about one pass in three walks to a point
            // offset by -5 to 4 on each axis; the other passes wait between minWaitTimer and
            // maxWaitTimer.
            if (Random.Range(0,3) == 2)
            {
                var randomX = Random.Range(-5,5);
                var randomZ = Random.Range(-5,5);
                NavMesh.SamplePosition(transform.position + new Vector3(randomX, 0f, randomZ), out var hit, 10f, 1 << NavMesh.GetAreaFromName("Walkable"));
                navMeshAgent.SetDestination(hit.position);
                yield return new WaitUntil(() => Vector3.Distance(transform.position, hit.position) < 1f);
            }
            else
            {
                yield return new WaitForSeconds(Random.Range(minWaitTimer, maxWaitTimer));
            }
            yield return null;
        }
    }
}
