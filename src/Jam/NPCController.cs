using System.Collections;
using UnityEngine;
using UnityEngine.AI;

namespace Jam
{
    /// <summary>
    /// Base of the level's other animals: a NavMeshAgent, a walking speed, the range of idle waits,
    /// and the behaviour loop a subclass runs.
    /// </summary>
    [RequireComponent(typeof(NavMeshAgent))]
    public abstract class NPCController : MonoBehaviour
    {
        [SerializeField] protected NavMeshAgent navMeshAgent;
        [SerializeField] protected float speed = 3.5f;
        [SerializeField] protected float minWaitTimer = 1f;
        [SerializeField] protected float maxWaitTimer = 4f;

        protected virtual void Awake()
        {
            if (navMeshAgent == null)
            {
                navMeshAgent = GetComponent<NavMeshAgent>();
            }
        }

        protected abstract IEnumerator Process();
    }
}
