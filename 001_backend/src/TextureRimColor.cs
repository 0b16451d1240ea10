/*
 * Pairs a texture with a colour; Tex is a reference, so copies share it.
 */
using UnityEngine;

public struct TextureRimColor {
    public Texture Tex;
    public Color Col;
}
