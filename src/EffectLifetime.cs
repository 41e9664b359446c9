/*
 * Destroys its game object two seconds after Start, using a coroutine started by name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EffectLifetime : MonoBehaviour
{
    void Start() {
        StartCoroutine("LifetimeEnded");
    }

    IEnumerator LifetimeEnded() {
        yield return new WaitForSeconds(2.0f);
        Destroy(this.gameObject);
    }
}
