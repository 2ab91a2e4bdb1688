/*
 * On Awake, disables the listed lights when quality level 0 is active; other levels leave them as
 * they are set in the scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class GarageLightsOptimizer : MonoBehaviour {

    public List<Light> LightsToOptimizeOff = new List<Light>();

    
        private void Awake()
        {
            int qualityLevel = QualitySettings.GetQualityLevel();
            if (qualityLevel == 0)
            {
                foreach (var l in LightsToOptimizeOff)
                    l.enabled = false;
            }
        }
    
        // Update is called once per frame
        void Update () {
		
		}
}
