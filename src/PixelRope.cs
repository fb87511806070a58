/*
 * Manages a rope made of child rigidbodies. On start it raises the global 2D solver iteration
 * counts to at least physicsIterations and sorts the links by distance from the root. Every frame
 * it moves the root onto the nearest link. Disabling it lowers the iteration counts back toward
 * their defaults. Freeze and Unfreeze switch every link between static and dynamic.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PixelRope : MonoBehaviour
{
    public Rigidbody2D[] links;
    public int physicsIterations = 7;

    int defaultPositionIterations;
    int defaultVelocityIterations;

    void Start()
    {
        defaultPositionIterations = Physics2D.positionIterations;
        defaultVelocityIterations = Physics2D.velocityIterations;
        // These are global Physics2D settings, so they affect every body in the scene while the
        // rope exists.
        Physics2D.positionIterations = Mathf.Max(physicsIterations, defaultPositionIterations);
        Physics2D.velocityIterations = Mathf.Max(physicsIterations, defaultVelocityIterations);
        List<Rigidbody2D> listBodies = new List<Rigidbody2D>();
        foreach (Transform t in transform)
        {
            listBodies.Add(t.GetComponent<Rigidbody2D>());
        }

        links = listBodies.ToArray();

        // After sorting, links[0] is the link nearest the root, and LateUpdate treats it as the
        // anchor.
        links = links.OrderBy((x) => Vector2.Distance(transform.position, x.transform.position)).ToArray();
    }

    void LateUpdate()
    {
        Vector3 displacement = links[0].transform.position - transform.position;

        foreach (Transform t in transform)
        {
            // The children are moved back by the same amount the root moves forward, so their
            // world positions stay the same.
            t.position -= displacement;
        }

        transform.position += displacement;
    }

    void OnDisable()
    {
        // Min only lowers the counts and never raises them above the saved defaults.
        Physics2D.positionIterations = Mathf.Min(Physics2D.positionIterations, defaultPositionIterations);
        Physics2D.velocityIterations = Mathf.Min(Physics2D.velocityIterations, defaultVelocityIterations);
    }

    public void Freeze()
    {
        foreach (Rigidbody2D rb in links)
        {
            rb.bodyType = RigidbodyType2D.Static;
        }
    }

    public void Unfreeze()
    {
        foreach (Rigidbody2D rb in links)
        {
            rb.bodyType = RigidbodyType2D.Dynamic;
        }
    }
}
