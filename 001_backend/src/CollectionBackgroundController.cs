/*
 * Scrolls a background texture sideways by page. The Go methods set a target offset that Update
 * eases toward each frame, while the Set methods jump there at once.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class CollectionBackgroundController : MonoBehaviour
{
    public static CollectionBackgroundController Instance { get; private set; }
    
    public bool UpdatingOffset { get; private set; }
    
    public float textureOffsetPerPage = 0.2f;
    public float speed = 2f; // speed of texture offset changing
    
    private Renderer bgRenderer;
    private float currentOffset;
    private float targetOffset;    

    private void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        this.bgRenderer = this.GetComponent<Renderer>();
        this.currentOffset = 0f;
        this.targetOffset = 0f;
        this.UpdatingOffset = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (UpdatingOffset == true)
        {
            // Each frame closes the fraction speed × smoothDeltaTime of the gap. At 2 × 0.016 =
            // 0.032, going from 0 to 0.2 first moves to 0.0064.
            currentOffset = Mathf.Lerp(currentOffset, targetOffset, speed * Time.smoothDeltaTime);

            if (Mathf.Abs(currentOffset - targetOffset) > 0.002f)
            {
                setTextureOffset(currentOffset);
            }
            else
            {
                // Within 0.002 of the target, currentOffset snaps to it without writing the
                // material, which keeps the last offset written. UpdatingOffset stays true.
                currentOffset = targetOffset;
            }
        }
    }

    private void setTextureOffset(float offset)
    {
        // Renderer.material gives this renderer its own material instance, so other users of the
        // shared material do not scroll.
        bgRenderer.material.SetTextureOffset("_MainTex", new Vector2(offset, 0f));
    }
        
    /// <summary>
    /// Offsets add up: from page 2, a call with 1 targets 3 × 0.2 = 0.6 at the default offset per
    /// page.
    /// </summary>
    public void GoToPageRelative(float pageOffset)
    {
        targetOffset += pageOffset * textureOffsetPerPage;
        UpdatingOffset = true;
    }

    /// <summary>
    /// For debugging, spoofing -- dont use in general purposes.
    /// </summary>
    public void SetPageRelative(float pageOffset)
    {
        targetOffset += pageOffset * textureOffsetPerPage;
        currentOffset = targetOffset;
        setTextureOffset(currentOffset);
    }

    public void GoToPage(float pageIndex)
    {
        targetOffset = pageIndex * textureOffsetPerPage;
        UpdatingOffset = true;
    }

    /// <summary>
    /// For debugging, spoofing -- dont use in general purposes.
    /// </summary>
    public void SetPage(float pageIndex)
    {
        targetOffset = pageIndex * textureOffsetPerPage;
        currentOffset = targetOffset;
        setTextureOffset(currentOffset);
    }
}
