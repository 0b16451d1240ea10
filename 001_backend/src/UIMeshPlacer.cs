/*
 * Pushes the assigned mesh and material into the sibling CanvasRenderer once on Awake, also
 * running in edit mode.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasRenderer)), ExecuteInEditMode]
public class UIMeshPlacer : MonoBehaviour
{
    public Mesh mesh;
    public Material material;

    private CanvasRenderer canvasRenderer;

    public void Awake()
    {
        canvasRenderer = GetComponent<CanvasRenderer>();

        canvasRenderer.SetMesh(mesh);
        canvasRenderer.SetMaterial(material, null);
    }
}
