/*
 * Singleton component holding references to the character shader and its transparent variant.
 */
using UnityEngine;

public class IgUsedShaders : IgSingletonMonoBehaviour<IgUsedShaders>
{
    public Shader character;
    public Shader characterTransparent;

}
