/*
 * Drives the rover gallery screen. SaveToGallery renders the current rover through a dedicated
 * camera and stores that image and the rover under a generated free name. CreateItems rebuilds the
 * grid from the stored names. Each item is wired to Item_OnRemove, which deletes the stored rover
 * and rebuilds the grid again. The child named "SaveNew" survives each rebuild and is moved to the
 * end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoverGalleryMenu : MonoBehaviour {
    public GameObject TemplatePrefab;
    public GridLayoutGroup GridLayout;
    public Camera GalleryCapturer;
    // Start is called before the first frame update
    void Start() {
        
    }

    // Update is called once per frame
    void Update() {
        
    }

    /// <summary>
    /// namesNum 2 with padding 0 gives "Rover 3".
    /// </summary>
    private string GetNextFileName(int namesNum, int padding = 0) {
        return string.Format("Rover {0}", namesNum + 1 + padding);
    }

    public void SaveToGallery() {
        StartCoroutine(DoSave());
    }

    /// <summary>
    /// The capture camera is enabled and two end-of-frame waits pass so its target texture holds a
    /// rendered image before ReadPixels reads it.
    /// </summary>
    private IEnumerator DoSave() {
        GalleryCapturer.gameObject.SetActive(true);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        var rover = GameHandler.Instance.CurrentRover;
        if (rover != null) {
            var names = StorageModel.GetGalleryRoverNames(UserSession.Instance.Name);
            // First tries count+1, e.g. "Rover 5" with 4 names. If that is taken, the loop
            // restarts at "Rover 2" and walks upward, stopping after it tries "Rover 100".
            var newName = GetNextFileName(names.Count);
            for (int namesNum = 1; namesNum < 100 && names.Contains(newName); namesNum++) {
                newName = GetNextFileName(namesNum);
            }
            StorageModel.AddGalleryRoverName(UserSession.Instance.Name, newName);
            var texture = GalleryCapturer.targetTexture;
            // ReadPixels copies from the active RenderTexture, so the capture target is made
            // active before reading and cleared afterwards.
            RenderTexture.active = texture;
            var image = new Texture2D(texture.width, texture.height);
            image.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
            // The pixels are packed by Utils.ColorsToBytes and Base64-encoded. Width and height
            // are stored alongside, so LoadRoverImage can check the pixel count.
            string data = Convert.ToBase64String(Utils.ColorsToBytes(image.GetPixels()));
            Destroy(image);
            GalleryCapturer.gameObject.SetActive(false);
            RenderTexture.active = null;
            StorageModel.SaveRoverImageToGallery(UserSession.Instance.Name, newName, data, texture.width, texture.height);
            StorageModel.SaveRoverToGallery(UserSession.Instance.Name, newName, rover);
        }
        // Runs whether or not a rover existed, so the grid is refreshed either way.
        CreateItems();
    }

    public void CreateItems() {
        List<GameObject> listForDelete = new List<GameObject>();
        foreach (Transform child in GridLayout.transform) {
            if (child.name != "SaveNew") {
                listForDelete.Add(child.gameObject);
            }
        }
        // Each item's texture is a runtime Texture2D from LoadRoverImage, which destroying the
        // GameObject does not free, so it is destroyed explicitly first.
        listForDelete.ForEach(child => Destroy(child.GetComponentInChildren<RawImage>(true).texture));
        listForDelete.ForEach(child => Destroy(child));

        var names = StorageModel.GetGalleryRoverNames(UserSession.Instance.Name);
        foreach (var name in names) {
            GameObject newItem = Instantiate(TemplatePrefab, GridLayout.transform);
            newItem.name = name;
            TextMeshProUGUI nameText = newItem.transform.Find("Name").GetComponent<TextMeshProUGUI>();
            nameText.text = name;
            var item = newItem.GetComponent<RoverGalleryItem>();
            item.OnRemove += Item_OnRemove;
            item.RoverName = name;
            RawImage image = newItem.GetComponentInChildren<RawImage>(true);
            image.texture = LoadRoverImage(name);
        }
        // Keeps the "SaveNew" entry after all the freshly instantiated items.
        GridLayout.transform.Find("SaveNew").SetAsLastSibling();
    }

    private void Item_OnRemove(object sender, RoverGalleryItem.StringEventArg e) {
        StorageModel.RemoveGalleryRover(UserSession.Instance.Name, e.Name);
        CreateItems();
    }

    /// <summary>
    /// Returns a blank 256x256 texture when nothing is stored, when the data is empty, when the
    /// decoded color count differs from Width*Height, or when any step throws. For example, a
    /// stored 128x64 image must decode to exactly 8192 colors.
    /// </summary>
    private Texture2D LoadRoverImage(string name) {
        try {
            SerializableImage stored = StorageModel.LoadRoverImageFromGallery(UserSession.Instance.Name, name);
            if (stored != null) {
                var texture = new Texture2D(stored.Width, stored.Height, TextureFormat.RGB24, false);
                if (!string.IsNullOrEmpty(stored.Data)) {
                    Color[] colors = Utils.BytesToColors(Convert.FromBase64String(stored.Data));
                    if (colors.Length == stored.Width * stored.Height) {
                        texture.SetPixels(colors);
                        texture.Apply();
                        return texture;
                    }
                }
            }
        } catch (Exception) {
        }
        return new Texture2D(256, 256, TextureFormat.RGBA32, false);
    }
}
