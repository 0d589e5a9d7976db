/*
 * Builds a sprite from the base mask texture whose mesh is copied from the sprite shape renderer's
 * index, position and UV channels, and assigns it to the sprite mask. It runs on demand from an
 * inspector button.
 */
using Unity.Collections;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.Rendering;

public class BackgroundMaskController : MonoBehaviour
{
    [NaughtyAttributes.Button]
    public void InheritRendererData()
    {
        NativeArray<ushort> indices;
        NativeSlice<Vector3> vertices;
        NativeSlice<Vector2> uvs;

        shape.spriteShapeRenderer.GetChannels(65536, out indices, out vertices, out uvs);

        var convertedSprite = Sprite.Create(baseMaskTexture, new Rect(0, 0, baseMaskTexture.width, baseMaskTexture.height), new Vector2(0, 0));

        // The renderer returns slices, while SetVertexAttribute takes NativeArrays, so the data is
        // copied into temporary arrays of matching length.
        var newVertices = new NativeArray<Vector3>(vertices.Length, Allocator.Temp);
        var newUvs = new NativeArray<Vector2>(uvs.Length, Allocator.Temp);
        vertices.CopyTo(newVertices);
        uvs.CopyTo(newUvs);

        convertedSprite.SetVertexAttribute(VertexAttribute.Position, newVertices);
        convertedSprite.SetVertexAttribute(VertexAttribute.TexCoord0, newUvs);
        convertedSprite.SetIndices(indices);

        mask.sprite = convertedSprite;
    }

    public SpriteShapeController shape;
    public SpriteMask mask;
    public Texture2D baseMaskTexture;
}
