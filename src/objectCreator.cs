/*
 * Fills the scene with plants. At start it loads seven prefabs from Resources, then looks at each
 * direct child of this object. A child whose name begins with a prefab's name gets a copy of that
 * prefab placed on it, and children matching no prefix are left unchanged.
 */
using UnityEngine;


public class objectCreator : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        GameObject tree1 = Resources.Load<GameObject>(@"prefabs/tree1");
        GameObject tree2 = Resources.Load<GameObject>(@"prefabs/tree2");
        GameObject tree3 = Resources.Load<GameObject>(@"prefabs/tree3");
        GameObject bush1 = Resources.Load<GameObject>(@"prefabs/bush1");
        GameObject bush2 = Resources.Load<GameObject>(@"prefabs/bush2");
        GameObject bush3 = Resources.Load<GameObject>(@"prefabs/bush3");
        GameObject bush4 = Resources.Load<GameObject>(@"prefabs/bush4");

        foreach(Transform child in transform)
        {
            // Prefixes are tested in this order and the first match wins, so a child named
            // "tree12" gets the tree1 prefab.
            if(child.gameObject.name.StartsWith("tree1"))
                CreatePlant(child, tree1);
            else if (child.gameObject.name.StartsWith("tree2"))
                CreatePlant(child, tree2);
            else if (child.gameObject.name.StartsWith("tree3"))
                CreatePlant(child, tree3);
            else if (child.gameObject.name.StartsWith("bush1"))
                CreatePlant(child, bush1);
            else if (child.gameObject.name.StartsWith("bush2"))
                CreatePlant(child, bush2);
            else if (child.gameObject.name.StartsWith("bush3"))
                CreatePlant(child, bush3);
            else if (child.gameObject.name.StartsWith("bush4"))
                CreatePlant(child, bush4);
        }
    }

    /// <summary>
    /// Setting parent keeps the copy's world pose, so localPosition is zeroed afterwards to move it
    /// onto the marker; its rotation stays as instantiated.
    /// </summary>
    void CreatePlant(Transform parent, GameObject prefab)
    {
        var obj = Instantiate(prefab);
        obj.transform.parent = parent;
        obj.transform.localPosition = new Vector3(0, 0, 0);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
