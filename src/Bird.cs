using UnityEngine;

/// <summary>
/// A bird flying straight across the field; Birds spawns it and destroys it once it leaves the
/// grass bounds.
/// </summary>
public class Bird : MonoBehaviour
{
    public Vector3 velocity;

    public void SetPosition(Vector3 loc)
    {
        transform.position = loc;
    }

    /// <summary>
    /// The heading is one of four billboard directions; the sprite faces left and is mirrored
    /// when the bird flies to the right.
    /// </summary>
    public void StartFlying(Vector3 v)
    {
        velocity = v;
        GetComponent<SpriteRenderer>().flipX = v.x > 0;
    }

    void Update()
    {
        transform.position += velocity * Time.deltaTime;
    }
}
