/*
 * Destroys its own GameObject once _delay seconds have passed after Start.
 */
using UnityEngine;
public class DestroyAfterTime : MonoBehaviour
{
    public float _delay = 10f;

    void Start()
    {
        Destroy(this.gameObject, _delay);
    }
}
