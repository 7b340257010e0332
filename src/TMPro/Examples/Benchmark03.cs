/*
 * Spawns NumberOfNPC text objects at the origin in Start, each showing a yellow "@" at font size
 * 96, as either TextMeshPro or the legacy TextMesh depending on SpawnType.
 */
using UnityEngine;

namespace TMPro.Examples
{

    public class Benchmark03 : MonoBehaviour
    {
        //0 - New Text Object
        //1 - Old Text Object
        public int SpawnType;
        public int NumberOfNPC = 12;

        public Font TheFont;

        void Awake()
        {
 
        }

        // Use this for initialization
        void Start()
        {
            for (int i = 0; i < NumberOfNPC; i++)
            {
                // Zero selects TextMeshPro; any other value falls through to the legacy TextMesh
                // path.
                if (SpawnType == 0)
                {
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0);

                    TextMeshPro textMeshComponent = go.AddComponent<TextMeshPro>();
                    textMeshComponent.alignment = TextAlignmentOptions.Center;
                    textMeshComponent.fontSize = 96;
                    textMeshComponent.text = "@";
                    textMeshComponent.color = new Color32(255, 255, 0, 255);
                }
                else
                {
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0);

                    TextMesh tm = go.AddComponent<TextMesh>();
                    // The legacy path needs TheFont assigned, since both the material and the font
                    // are read from it; the renderer added along with the TextMesh is given the
                    // font's material.
                    tm.GetComponent<Renderer>().sharedMaterial = TheFont.material;
                    tm.font = TheFont;
                    tm.anchor = TextAnchor.MiddleCenter;
                    tm.fontSize = 96;
                    tm.color = new Color32(255, 255, 0, 255);
                    tm.text = "@";
                }
            }
        }
    }
}
