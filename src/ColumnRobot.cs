/*
 * Moves an object up and down on its local y between two limits set at Start, each instance with a
 * random starting point, direction and speed.
 */
using UnityEngine;

public class ColumnRobot : MonoBehaviour
{
    public float distance = 10;
    public float speed = 0.5f;

    private bool up;
    private float topY;

    void Start()
    {
        // For example, starting y 0 with distance 10 gives topY 5. The start moves to somewhere in
        // [-5, 5], and the object bounces between 5 and -5.
        topY = transform.localPosition.y + distance / 2f;
        transform.localPosition += new Vector3(0, distance / 2f, 0) - new Vector3(0, Random.value * distance, 0);
        up = (Random.value > 0.5f);
        // Speed is varied by up to ±25%, so 0.5 becomes a value between 0.375 and 0.625.
        speed += (Random.value * (speed * 0.5f) - speed * 0.25f);
    }

    void Update()
    {
        if (up)
        {
            transform.localPosition += new Vector3(0, 1, 0) * speed * Time.deltaTime;
            up = transform.localPosition.y < topY;
        }
        else 
        {
            transform.localPosition += new Vector3(0, -1, 0) * speed * Time.deltaTime;
            up = transform.localPosition.y < (topY - distance);
        }
    }
}
