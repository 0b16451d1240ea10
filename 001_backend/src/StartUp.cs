/*
 * Empty MonoBehaviour whose Start and Update callbacks perform no work.
 */
using backend;
using UnityEngine;

public class StartUp : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
