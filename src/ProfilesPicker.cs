/*
 * An empty MonoBehaviour whose Start and Update callbacks do nothing.
 */
using UnityEngine;

public class ProfilesPicker : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
