/*
 * Tweens a renderer's glow colors toward the color that the current scheme gives this object's
 * role, writing through a MaterialPropertyBlock so the shared material itself stays unchanged. It
 * recolors on enable and whenever ChangeColor is called.
 */
using DG.Tweening;
using UnityEngine;

public class MaterialColorSchemeSetter : MonoBehaviour
{
    public ColorEntity              type;
    [SerializeField]
    private Renderer                renderer = null;

    private MaterialPropertyBlock   _propBlock;
    private int                     glowColorShaderId;
    private int                     glowTexColorShaderId;
    private Tween                   colorTween;
    
    private void Awake()
    {
        _propBlock = new MaterialPropertyBlock();
        // Property IDs are looked up once here and reused on every tween step.
        glowColorShaderId       = Shader.PropertyToID("_MKGlowColor");
        glowTexColorShaderId    = Shader.PropertyToID("_MKGlowTexColor");
    }

    private void OnValidate()
    {
        renderer = GetComponent<Renderer>();
    }

    private void OnEnable()
    {
        ChangeColor();
    }

    public void ChangeColor()
    {
        // Reads the renderer's current block first, so the tween starts from the color already
        // shown and other block values are kept.
        renderer.GetPropertyBlock(_propBlock);

        Color newColor;
        switch (type)
        {
            case ColorEntity.player:    newColor = GameSettings.Instance.currentColorScheme.playerColor;      break;
            case ColorEntity.obstacle:  newColor = GameSettings.Instance.currentColorScheme.obstaclesColor;   break;
            case ColorEntity.prop:      newColor = GameSettings.Instance.currentColorScheme.propsColor;       break;
            default:                    newColor = Color.blue;                                                break;
        }

        Color currColor = _propBlock.GetColor(glowColorShaderId);
        // Killing the running tween keeps an earlier recolor from overwriting this one partway
        // through.
        colorTween?.Kill();
        colorTween = DOTween.To(() => currColor, x => currColor = x, newColor, GameSettings.Instance.colorChangeTweenDuration)
                .SetEase(GameSettings.Instance.colorChangeEase)
                .OnUpdate(() =>
                { 
                    // Stops writing if the renderer was destroyed while the tween was still
                    // running.
                    if (!renderer)
                    {
                        return;
                    }

                    _propBlock.SetColor(glowColorShaderId,      currColor);
                    _propBlock.SetColor(glowTexColorShaderId,   currColor);
                    renderer.SetPropertyBlock(_propBlock);

                });
    }
}
