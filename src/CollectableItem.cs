using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Supply box that counts as collected once it touches the destination collider, and as broken once
/// it falls below -30 on y.
/// </summary>
public class CollectableItem : MonoBehaviour {
    Collider   destination;
    public bool Collected;
    public bool Broken;

    bool destSet, teleporting;

    // Use this for initialization
    void Start () {
        // Default destination is the first collider under the object tagged "Respawn"; the call
        // below locks it in unless one was set before, so later calls need force to replace it.
        var respawn = GameObject.FindGameObjectWithTag("Respawn").GetComponentInChildren<Collider>();
        SetDestBounds(respawn);

        Collected = false;
        Broken = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(transform.position.y < -30.0f)
        {
            Broken = true;
        }
	}

    public void SetDestBounds(Collider target, bool force = false)
    {
        // Only the first assignment sticks unless force is set, so a box given its destination
        // before Start keeps it.
        if(!destSet || force) 
        {
            destSet         = true;
            destination     = target;
        }
    }

    IEnumerator Teleport() 
    {
        yield return new WaitForSeconds(0.2f);

        var scale = transform.localScale;

        // Shrinks linearly to zero over half a second of scaled time; at t = 0.25 the scale is
        // half the original.
        for(float t = 0.0f; t < 0.5f; t += Time.deltaTime)
        {
            transform.localScale = scale * ((0.5f - t) / 0.5f);
            yield return null;
        }

        Collected = true;

        // Collected is set a frame before the object is disabled, so pollers can see it while it
        // still exists.
        yield return new WaitForEndOfFrame();

        gameObject.SetActive(false);
    }

    void OnCollisionEnter(Collision collision) 
    {
        // The teleporting flag stops repeated contacts from starting a second coroutine.
        if(collision.collider == destination && !teleporting)
        {
            teleporting = true;
            StartCoroutine(Teleport());
        }
    }
}
