using UnityEngine;

public class SceneLoaderCanvas : MonoBehaviour
{
    public RectTransform Mask;
    public RectTransform Slider;

    /// <summary>
    /// Mask width is progress times the slider width: 1 gives the full slider width.
    /// </summary>
    public void SetProgress(float progress) {
        Mask.sizeDelta = new Vector2(progress * Slider.sizeDelta.x, Slider.sizeDelta.y);
    }
}
