/*
 * Networked pog whose owner, ID and flip state sync from server to clients. Non-host clients
 * register the pog with the spawner at start, and gaining or losing authority turns physics on or
 * off on the attached NetworkPhysicObject. Boost makes the pog heavier and gives it a random kick
 * and spin, then a coroutine takes the extra mass off one second later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class PogBehaviour : NetworkBehaviour
{
    [SyncVar]
    public string OwnerId;

    [SyncVar]
    public string PogId;

    [SyncVar]
    int Flipped = 0;

    public override void OnStartClient()
    {
        base.OnStartClient();

        // Only on non-host 
        if (!isServer && isClient)
        {
            // Add to list and apply texture
            PogsSpawner.Instance.AddPog(transform);
        }
    }

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();

        NetworkPhysicObject networkPhysic = GetComponent<NetworkPhysicObject>();
        networkPhysic.EnablePhysic(true);
    }

    public override void OnStopAuthority()
    {
        base.OnStopAuthority();

        NetworkPhysicObject networkPhysic = GetComponent<NetworkPhysicObject>();
        networkPhysic.EnablePhysic(false);
    }

    public void Boost()
    {
        PogsManager.MatchSettings matchSettings = PogsManager.Instance.CurrentMatchSettings;
        Rigidbody rb = GetComponent<Rigidbody>();
        rb.mass += matchSettings.ExtraMassOnPogBoost;

        // Each axis is drawn on its own between the min and max settings. VelocityChange ignores
        // mass, so the extra mass does not weaken this kick.
        rb.AddForce(new Vector3(Random.Range(matchSettings.MinPogBoostForce.x, matchSettings.MaxPogBoostForce.x),
            Random.Range(matchSettings.MinPogBoostForce.y, matchSettings.MaxPogBoostForce.y),
            Random.Range(matchSettings.MinPogBoostForce.z, matchSettings.MaxPogBoostForce.z)),
            ForceMode.VelocityChange);

        rb.AddTorque(Random.onUnitSphere * Random.Range(matchSettings.MinPogBoostTorque, matchSettings.MaxPogBoostTorque), ForceMode.VelocityChange);

        StartCoroutine(StopBoost(1));
    }

    IEnumerator StopBoost(float delay)
    {
        yield return new WaitForSeconds(delay);

        Rigidbody rb = GetComponent<Rigidbody>();
        // Rereads the current settings, so the mass comes back only if ExtraMassOnPogBoost has not
        // changed since Boost.
        rb.mass -= PogsManager.Instance.CurrentMatchSettings.ExtraMassOnPogBoost;
    }

    public void SetFlipped(int playerIndex)
    {
        Flipped = playerIndex + 1;
    }

    public void SetUnflipped()
    {
        Flipped = 0;
    }

    public bool IsFlipped()
    {
        return Flipped >= 1;
    }

    public int GetFlippedBy()
    {
        // Returns -1 when the pog is not flipped, because Flipped is 0.
        return Flipped - 1;
    }
}
