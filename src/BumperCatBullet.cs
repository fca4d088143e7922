/*
 * Moves its object along its facing at speed units per second on each physics step; playerNumber
 * and power are only stored.
 */
using UnityEngine;

public class BumperCatBullet : MonoBehaviour
{
    public int playerNumber = -1;
    public float speed = 1f;
    public float power = 500f;
    Vector3 normalizeDir;

    private void FixedUpdate()
    {
        transform.position += transform.forward * speed * Time.deltaTime;
    }
}
