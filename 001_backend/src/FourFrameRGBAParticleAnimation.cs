/*
 * While the particle system plays, writes how far it is through its start lifetime into the shared
 * material's "_F" float. For example, time 1 with lifetime 4 gives 0.25.
 */
using UnityEngine;

public class FourFrameRGBAParticleAnimation : MonoBehaviour {

    private ParticleSystem ps;
    private Material mat;

	void Start () {
        ps = GetComponent<ParticleSystem>();
        // Because this is the shared material, every renderer using it sees the same value.
        mat = GetComponent<ParticleSystemRenderer>().sharedMaterial;   
    }

    void Update()
    {
        if((ps.isPlaying == true) && (ps.time < ps.startLifetime))
        {
            mat.SetFloat("_F", ps.time / ps.startLifetime);      
        }
    }
}
