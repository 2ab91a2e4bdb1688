using UnityEngine;

namespace Unit
{
    /// <summary>
    /// The plane over the garage's building area; its colour shows whether the area is free.
    /// </summary>
    public class BuildingAreaPlane : MonoBehaviour
    {
        public bool Enabled;
        public Color FreeColor = new Color(0, 1, 0, 0.3f);
        public Color TakenColor = new Color(1, 0, 0, 0.3f);

        private Renderer _renderer;

        void Start()
        {
            _renderer = GetComponentInChildren<Renderer>();
        }

        void Update()
        {
            _renderer.material.color = Enabled ? FreeColor : TakenColor;
        }
    }
}
