/*
 * Drives a kinematic-style car from system-player input: Jump accelerates, Fire reverses, and
 * Horizontal steers at a rate that scales with speed. Each frame it overwrites the rigidbody
 * velocity along the car's facing and feeds steering times speed to the animator.
 */
using Rewired;
using UnityEngine;

public class CarController:MonoBehaviour {
    Rigidbody _rigidbody;
    Player _controller;
    float _angle;
    float _speed;
    Animator _anim;

    // Start is called before the first frame update
    void Start() {
        _rigidbody=GetComponent<Rigidbody>();
        _controller=ReInput.players.GetSystemPlayer();
        _anim=GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update() {
        Vector2 input=Vector2.zero;
        input.x=_controller.GetAxis("Horizontal");
        // Fire is checked after Jump, so when both are held, -0.5 wins.
        if(_controller.GetButton("Jump")) input.y=1;
        if(_controller.GetButton("Fire")) input.y=-0.5f;

        float maxSpeed=4;
        
        
        
        if(Mathf.Abs(input.y)>0) {
            float sAcceleration=3;
            _speed+=input.y*Time.deltaTime*sAcceleration;
            // Only forward speed is capped. Reversing keeps lowering speed by 1.5 per second with
            // no lower bound.
            if(_speed>maxSpeed) _speed=maxSpeed;
        }
        else {
            float sDeceleration=5;
            _speed=Mathf.MoveTowards(_speed,0,sDeceleration*Time.deltaTime);
        }
        
        // Turn rate is 60 degrees per second at full speed, 30 at a speed of 2, and none when
        // stopped. It flips sign when reversing.
        float aAcceleration=60*(_speed/maxSpeed);
        if(Mathf.Abs(input.x)>0.1f) {
            _angle+=aAcceleration*Mathf.Sign(input.x)*Time.deltaTime;

            Quaternion rot=Quaternion.Euler(0,_angle,0);
            _rigidbody.MoveRotation(rot);
        }

        // Setting velocity every frame replaces any motion from physics forces.
        _rigidbody.velocity=transform.forward*_speed;
        
        _anim.SetFloat("Steering",input.x*_speed);
    }
}
