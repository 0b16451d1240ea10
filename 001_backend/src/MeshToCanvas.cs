using UnityEngine;

public class MeshToCanvas : MonoBehaviour {

    public Mesh mesh;
	// Use this for initialization
	void Start () {
        // Needs a CanvasRenderer on the same object. The mesh is set once, so later changes to the
        // mesh field are not shown.
        GetComponent<CanvasRenderer>().SetMesh(mesh);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
