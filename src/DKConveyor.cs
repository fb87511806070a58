/*
 * Carries controllers standing on a conveyor surface along a fixed direction. OnTouch gathers
 * controllers reported from the Up direction into a set, and each FixedUpdate moves them, clears
 * the set and runs the base edge test again.
 */
using System.Collections.Generic;
using UnityEngine;

public class DKConveyor : BoundsCheck
{
    public float speed = 1.0f;
    public Vector2 direction = Vector2.right;
    public float size = 1.0f;

    private HashSet<Controller2D> _passengers = new();
    private DonkeyKent _dk;

    protected override void Start()
    {
        base.Start();
        _dk = GetComponentInParent<DonkeyKent>();
    }

    public override void FixedUpdate()
    {
        // Speed rises by 0.1 per completed game loop: base 1.0 with 2 loops moves passengers at
        // 1.2 units per second.
        float effSpeed = speed + _dk.loops * 0.1f;

        foreach (var c in _passengers)
        {
            if (!c) continue;
            c.Move(direction * effSpeed * Time.deltaTime, false);
        }

        // The set is emptied after every step, so a controller is carried only while it keeps
        // being reported.
        _passengers.Clear();

        TestEdges();
    }

    /// <summary>
    /// Only contacts from above count, and the conveyor's own transform and controllers flagged to
    /// ignore conveyors are skipped; the HashSet keeps each controller to one move per step.
    /// </summary>
    public override void OnTouch(RaycastHit2D hit, Direction direction)
    {
        if (direction != Direction.Up || hit.transform == transform) return;

        Controller2D c = hit.transform.GetComponent<Controller2D>();
        if (!c || c.ignoreConveyors) return;

        if (!_passengers.Contains(c))
            _passengers.Add(c);
    }
}
