/*
 * Plays a coin flip between two players. StartSequence gets each player's face colour and profile
 * picture, then runs a coroutine that places the two pictures on two coin materials in an order
 * picked by rnd, fires the animator and moves the camera away and back. The fields keep that
 * choice so switchTextures can later restore a fixed order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using backend;

public class CoinFlipController : MonoBehaviour
{
    public static CoinFlipController Instance;
    public Renderer Renderer;

    public Texture DefaultOne;
    public Texture DefaultTwo;

    public Material Faces;
    public Texture FacesTex;

    private Material mat1;
    private Material mat2;
    private float rnd;

    private Texture one;
    private Texture two;

    private RenderTexture lastFaceOneTex;
    private RenderTexture lastFaceTwoTex;

    /// <summary>
    /// This is a counter, not a flag, so IsAnimateing stays true while any overlapping run is still
    /// going.
    /// </summary>
    private int animateing;
    public bool IsAnimateing
    {
        get { return animateing > 0; }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (lastFaceOneTex != null) Destroy(lastFaceOneTex);
        if (lastFaceTwoTex != null) Destroy(lastFaceTwoTex);
    }
    // Use this for initialization
    void Start()
    {

    }

    void Update()
    {
    }

    public void StartSequence(string winnerId, string loserId)
    {
        var winingCoinInfo = ProfilePicFactory.Instance.GenertateProfilePicSetup(winnerId);
        var loserCoinInfo = ProfilePicFactory.Instance.GenertateProfilePicSetup(loserId);

        var winColor = new Color32((byte)winingCoinInfo[0], (byte)winingCoinInfo[1],
                                    (byte)winingCoinInfo[2], (byte)winingCoinInfo[3]);

        var loserColor = new Color32((byte)loserCoinInfo[0], (byte)loserCoinInfo[1],
                                    (byte)loserCoinInfo[2], (byte)loserCoinInfo[3]);

        var winnerprofilePic = UserDataHelper.Instance.GetPlayerById(winnerId).ProfilePic;
        var loserprofilePic = UserDataHelper.Instance.GetPlayerById(loserId).ProfilePic;

        StartCoroutine(sequence(winnerprofilePic, loserprofilePic, winColor, loserColor));
    }

    private IEnumerator sequence(Texture picOne, Texture picTwo, Color32 faceOne, Color32 faceTwo)
    {
        animateing++;

        if (lastFaceOneTex != null) Destroy(lastFaceOneTex);
        if (lastFaceTwoTex != null) Destroy(lastFaceTwoTex);

        var faceOneTex = new RenderTexture(256, 256, 0);
        var faceTwoTex = new RenderTexture(256, 256, 0);
        lastFaceOneTex = faceOneTex;
        lastFaceTwoTex = faceTwoTex;

        // Faces is one shared material, so each colour must be set right before its own blit into
        // a 256x256 texture.
        Faces.SetColor("_Color", faceOne);
        Graphics.Blit(FacesTex, faceOneTex, Faces);

        Faces.SetColor("_Color", faceTwo);
        Graphics.Blit(FacesTex, faceTwoTex, Faces);

        if (picOne == null)
            one = faceOneTex;
        else
            one = picOne;

        if (picTwo == null)
            two = faceTwoTex;
        else
            two = picTwo;

        rnd = Rnd.Range(10f);

        Debug.Log(rnd);
        mat1 = Renderer.materials[1];
        mat2 = Renderer.materials[2];

        // A negative rnd puts picture one on slot 1 and picture two on slot 2. Any other value
        // swaps them.
        if (rnd < 0)
        {
            mat1.SetTexture("_MainTex", one);
            mat2.SetTexture("_MainTex", two);
        }
        else
        {
            mat1.SetTexture("_MainTex", two);
            mat2.SetTexture("_MainTex", one);
        }

        GetComponent<Animator>().SetTrigger("StartCoinFlip");
        // WaitForSeconds counts scaled time, so scaling by timeScale keeps the waits near 4 and 3
        // real seconds while the scale stays constant.
        yield return new WaitForSeconds(4f * Time.timeScale);
        CameraMovement.Instance.ChangeLocation("MultiCoin");
        yield return new WaitForSeconds(1f * 3f * Time.timeScale);
        CameraMovement.Instance.ChangeLocation("Multi");
        animateing--;
    }

    /// <summary>
    /// This acts only when sequence placed the pictures swapped, and then puts one back on slot 1
    /// and two on slot 2. A sequence must have run first so that mat1 and mat2 are set.
    /// </summary>
    public void switchTextures()
    {
        if (rnd >= 0)
        {
            mat1.SetTexture("_MainTex", one);
            mat2.SetTexture("_MainTex", two);
        }
    }
}
