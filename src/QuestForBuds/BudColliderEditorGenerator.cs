using ElriNix;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649     //Never assigned to, and will alway have it's default value

namespace QuestForBuds
{
    [ExecuteInEditMode]
    public class BudColliderEditorGenerator : MonoBehaviour
    {
        [SerializeField]
        protected GameObject _colliderPrefab;

        [SerializeField]
        private int _collidersCount;

        [SerializeField]
        private bool _startGeneration;

        private void Update()
        {
            if (_colliderPrefab == null)
                return;

            if (_collidersCount == 0)
                return;

            if (!_startGeneration)
                return;
            
            //Create Colliders
            
            Transform root = transform;
            
            for (int i = 0; i < _collidersCount; ++i)
            {
                GameObject gameObject = GameObject.Instantiate(_colliderPrefab, Vector3.zero, Quaternion.identity);
                gameObject.transform.SetParent(root, false);
                gameObject.layer = root.gameObject.layer;
            }
            
            // Set all size & offset.
            Rigidbody2D[] colliders = base.gameObject.GetComponentsInChildren<Rigidbody2D>();
            if (colliders != null)
            {
                RectTransform colliderContainer = root.transform as RectTransform;
                float colliderWidth = colliderContainer.rect.width / colliders.Length;
                Vector2 colliderSize = new Vector2(colliderWidth, colliderContainer.rect.height);
                
                foreach(Rigidbody2D collider in colliders)
                {
                    BoxCollider2D boxCollider = collider.gameObject.AddComponent<BoxCollider2D>();
                    boxCollider.size = colliderSize;
                    boxCollider.offset = Vector2.zero;
                }
            }
            
            #if UNITY_EDITOR
            UnityEditor.EditorUtility.SetDirty(base.gameObject);
            #endif

            //done
            _startGeneration = false;
        }
    }
}
