/*
 * Draws its object with the shared volumetric overlay material and passes it two HDR overlay
 * colours through a per-renderer property block. On validation the alpha sliders are copied into
 * the colours, and PunchAlpha flashes both alphas up and fades them back down. Apply rebuilds the
 * block on every call and keeps any main texture the renderer already carries.
 */
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

public class VolumetricOverlay : MonoBehaviour
{
    [ColorUsage(true, true)]
    public Color First = new Color(0, 0, 0, 0.0f);
    [ColorUsage(true, true)]
    public Color Second = new Color(1, 1, 1, 0.0f);

    static int prop_ColorOverlay1 = Shader.PropertyToID("_ColorOverlay1");
    static int prop_ColorOverlay2 = Shader.PropertyToID("_ColorOverlay2");
    static int SpriteRendererMainTex = Shader.PropertyToID("_MainTex");
    static int SpriteRendererMainTexTS = Shader.PropertyToID("_MainTex_TexelSize");

    [Range(0, 1)]
    public float FirstAlpha, SecondAlpha;

    int punchIndex;

    public void ApplyValuesTo(MaterialPropertyBlock propBlock)
    {
        propBlock.SetColor(prop_ColorOverlay1, First);
        propBlock.SetColor(prop_ColorOverlay2, Second);
    }

    public void PunchAlpha()
    {
        FirstAlpha = 1;
        SecondAlpha = 1;
        OnValidate();
        DOTween.Kill(this);
        // Both alphas jump to 1 and ease out to 0.02 over 0.7 seconds. Tweens targeting this
        // object are killed first, so a new punch restarts the fade instead of fighting an older
        // one.
        DOTween.To(() => FirstAlpha, (a) => { FirstAlpha = a; SecondAlpha = a; OnValidate(); }, 0.02f, 0.7f).SetEase(Ease.OutQuad).SetTarget(this);
    }

    public void ApplyValuesTo(Material material)
    {
        material.SetColor(prop_ColorOverlay1, First);
        material.SetColor(prop_ColorOverlay2, Second);
    }

    Renderer renderer;
    protected virtual void Reset()
    {
        renderer = GetComponent<Renderer>();
        Apply();
    }

    public virtual void OnValidate()
    {
        First.a = FirstAlpha;
        Second.a = SecondAlpha;
        Apply();
    }

    public void Start()
    {
        Apply();
    }

    static MaterialPropertyBlock temp_mpb = null;
    MaterialPropertyBlock mpb = null;

    [NaughtyAttributes.Button(enabledMode: EButtonEnableMode.Playmode)]
    public void Apply()
    {
        if (renderer == null)
        {
            renderer = GetComponent<Renderer>();
        }
        // Comparing this to null catches a component that has been destroyed, which Unity reports
        // as null.
        if (this == null || renderer == null)
            return;

        if (mpb == null)
            mpb = new MaterialPropertyBlock();
        mpb.Clear();

        // Every overlay shares one global material, so the per-object colours live only in the
        // property block.
        renderer.sharedMaterial = GlobalMaterials.Instance.VolumetricOverlay;

        fillWithDependantMPBs(renderer, mpb);

        ApplyValuesTo(mpb);

        renderer.SetPropertyBlock(mpb);
    }

    void fillWithDependantMPBs(Renderer r, MaterialPropertyBlock materialpropblock)
    {
        if (temp_mpb == null)
            temp_mpb = new MaterialPropertyBlock();
        temp_mpb.Clear();
        // The current block is read into a shared scratch block, so the main texture and its texel
        // size, when present, carry over into the new block that replaces it.
        r.GetPropertyBlock(temp_mpb);

        Texture t = temp_mpb.GetTexture(SpriteRendererMainTex);
        if (t != null)
        {
            materialpropblock.SetTexture(SpriteRendererMainTex, t);
            materialpropblock.SetVector(SpriteRendererMainTexTS, temp_mpb.GetVector(SpriteRendererMainTexTS));
        }
    }
}
