/*
 * A networked debris model. Setup sets the synced velocity and colour, and their hooks then launch
 * the body and tint its trail and material on clients. From Start onward it sprays sparks from
 * random mesh vertices every 0.3 seconds, and it removes itself with an explosion after ten
 * seconds.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.Networking;
public class DeathModel : NetworkBehaviour
{
    /// <summary>
    /// The hook runs on clients when the synced value changes, and it receives the new velocity.
    /// </summary>
    [SyncVar(hook = "LauchModel")]
    public float velocity;

    [SyncVar(hook = "OnColorChange")]
    public Color colorMotif;

    public GameObject sparksParticle;
    public GameObject explosionParticle;
    MeshFilter meshf;

    public TrailRenderer trailRenderer;

    Rigidbody RB;

    float destroyAfterSeconds = 10;

    // Use this for initialization
    void Start()
    {
        Invoke("DestroyWithEffects", destroyAfterSeconds);
        meshf = GetComponent<MeshFilter>();
        StartCoroutine(SparkEffects());
    }

    //change color only on client.
    void OnColorChange(Color c)
    {
        trailRenderer.material.SetColor("_TintColor", c);
        Renderer r = GetComponent<Renderer>();
        // The model gets its own copy of the material before tinting, so the colour stays on this
        // object.
        r.material = new Material(r.material);
        r.material.color = c;
    }

    public void Setup(float vel, Color color)
    {
        velocity = vel;
        colorMotif = color;
    }
    void LauchModel(float v)
    {
        RB = this.GetComponent<Rigidbody>();
        // The force is v times 3000 along the forward axis, so a velocity of 0.5 pushes with 1500.
        RB.AddForce(this.gameObject.transform.forward * (v * 10) * 300);
        RB.AddTorque(
            new Vector3(UnityEngine.Random.Range(-200, 200), UnityEngine.Random.Range(-200, 200), UnityEngine.Random.Range(-200, 200)));
    }

    IEnumerator SparkEffects()
    {

        // The loop ends only when the object is destroyed, which also stops its coroutines.
        while (true)
        {



            //find a random face/vertex and spawn particle effect from there
            Vector3[] vertices = meshf.mesh.vertices;
            // Random.Range with integer bounds excludes the upper bound, so the index stays inside
            // the vertex array.
            Vector3 v = vertices[UnityEngine.Random.Range(0, vertices.Length)];
            GameObject sparks = Instantiate(sparksParticle, v + this.transform.position, this.transform.rotation);
            sparks.GetComponent<Rigidbody>().AddForce(

                UnityEngine.Random.Range(-1000, 1000),
                UnityEngine.Random.Range(-1000, 1000),
               UnityEngine.Random.Range(-1000, 1000));


            yield return new WaitForSeconds(0.3f);
        }
    }


    void DestroyWithEffects()
    {
        //instantiate effects
        GameObject g = Instantiate(explosionParticle, this.gameObject.transform.position, this.gameObject.transform.rotation);
        // The explosion outlives the model and is removed seven seconds later.
        Destroy(g, 7);
        Destroy(this.gameObject);
    }
}
