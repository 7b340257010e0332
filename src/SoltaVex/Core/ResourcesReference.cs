/*
 * Wraps a Unity asset by its path so it is loaded only when asked for, either from the Resources
 * folder or through the AssetManager. The abstract WeakReference base holds the serialized path
 * and guid plus a non-serialized cached asset. Its asset getter loads synchronously on first read,
 * and LoadAsync runs the subclass coroutine through TaskManager. A per-instance _isLoading flag
 * makes overlapping async loads wait for the one in progress, and each loader checks the cache
 * again after its yield, so a synchronous load done meanwhile is kept. The closing non-generic
 * classes each fix the asset type.
 */
using System;
using System.Collections;
using SoltaVex.Core;
using SoltaVex.ThirdParty.TaskManager;
using UnityEngine;

namespace SoltaVex.Core
{
    /// <summary>
    /// A resource asset that lives in the "resource" folder (meant to give less reliance on Unity loading the asset unless it's required)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class ResourcesReference<T> : WeakReference<T> where T : UnityEngine.Object
    {
        public override void Load()
        {
            // Resources.Load gives null when nothing of type T is at the path, so the cache stays
            // empty and the next call tries again.
            if (!IsAssetLoaded)
                _cachedAsset = Resources.Load<T>(_path);
        }

        /// <summary>
        /// Waits a frame at a time while another load of this instance runs, then loads only if the
        /// cache is still empty; the callback runs on both branches, even when nothing was found.
        /// </summary>
        public override IEnumerator LoadAsyncCoroutine(Action<WeakReference<T>> onAssetLoaded)
        {
            // Block 
            while (_isLoading)
                yield return null;
            
            if (!IsAssetLoaded)
            {
                _isLoading = true;

                ResourceRequest request = Resources.LoadAsync<T>(_path);
                yield return request;

                // A synchronous Load may have filled the cache during the yield, and that asset is
                // kept; the as cast yields null if the loaded object is not a T.
                if (!IsAssetLoaded)
                    _cachedAsset = request.asset as T;

                _isLoading = false;

                if (onAssetLoaded != null)
                    onAssetLoaded(this);
            }
            else
            {
                if(onAssetLoaded != null)
                    onAssetLoaded(this);
            }
        }

        public override void Unload()
        {
            if (!IsAssetLoaded)
                return;
                       
            // Frees the asset in Unity before dropping the cached reference in the base class;
            // game objects (prefabs) are skipped, since Unity's UnloadAsset rejects them.
            if (!(_cachedAsset is GameObject))
                Resources.UnloadAsset(_cachedAsset);
            
            base.Unload();
        }        
    }

    /// <summary>
    /// An asset that lives in an asset bundle, loaded through the AssetManager by its path only when
    /// it is required.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class AssetReference<T> : WeakReference<T> where T : UnityEngine.Object
    {
        /// <summary>
        /// Synchronous load from the loaded bundles that does nothing once the asset is cached.
        /// </summary>
        public override void Load()
        {
            if (!IsAssetLoaded)
                _cachedAsset = AssetManager.Instance.GetAsset<T>(_path, LogError);
        }

        /// <summary>
        /// Same wait and re-check pattern as the Resources version, but the callback sits after the
        /// branch, so it runs once on either path.
        /// </summary>
        public override IEnumerator LoadAsyncCoroutine(Action<WeakReference<T>> onAssetLoaded)
        {
            while (_isLoading)
                yield return null;

            if (!IsAssetLoaded)
            {
                _isLoading = true;

                T loaded = null;
                // loaded stays null unless the AssetManager calls the success action; failures are
                // passed to LogError instead.
                yield return AssetManager.Instance.GetAssetAsyncCoroutine<T>(_path, (asset) => { loaded = asset; }, LogError);

                if (!IsAssetLoaded)
                    _cachedAsset = loaded;

                _isLoading = false;
            }

            if (onAssetLoaded != null)
                onAssetLoaded(this);
        }

        /// <summary>
        /// Error callback for both AssetManager calls; it only logs, so a failed load leaves the
        /// cache null and the next access retries.
        /// </summary>
        void LogError(Exception error)
        {
            SoltaVex.Services.Debugging.Debug.LogWarning("[AssetReference] " + _path + " (" + _guid + "): " + error.Message);
        }
    }

    [Serializable]
    public abstract class WeakReference<T> where T : UnityEngine.Object
    {       
        public Type assetType
        {
            get { return typeof(T); }
        }
        
        public bool isLoading
        {
            get { return _isLoading; }
        }
        
        public bool IsAssetLoaded
        {
            // Uses UnityEngine.Object's null comparison, so an asset destroyed elsewhere also
            // reads as not loaded.
            get { return _cachedAsset != null; }
        }

        public string path
        {
            get { return _path; }
        }

        /// <summary>
        /// Each read calls Load, which returns at once when cached; a missing asset is retried on
        /// every read.
        /// </summary>
        public T asset
        {
            get
            {
                Load();
                return _cachedAsset;
            }
        }        

        public void LoadAsync(Action<WeakReference<T>> onAssetLoaded)
        {
            TaskManager.CreateTask(LoadAsyncCoroutine(onAssetLoaded)).Start();
        }
        
        public abstract void Load();
        public abstract IEnumerator LoadAsyncCoroutine(Action<WeakReference<T>> onAssetLoaded);

        public virtual void Unload()
        {
            if (!IsAssetLoaded)
                return;
            
            _cachedAsset = null;            
        }
        
        protected bool _isLoading;
        /// <summary>
        /// _path is the key passed to both Resources and the AssetManager; _guid is used here only
        /// in log messages.
        /// </summary>
        [SerializeField]
        protected string _guid;
        [SerializeField]
        protected string _path;
        protected T _cachedAsset;
    }
    
    public class WeakReferenceAttribute : PropertyAttribute
    {
    }
}

#region Resource References
[Serializable]
public class ResourcesReferenceSprite : ResourcesReference<UnityEngine.Sprite>
{
}

[Serializable]
public class ResourcesReferenceTexture2D : ResourcesReference<UnityEngine.Texture2D>
{
}

[Serializable]
public class ResourcesReferenceMaterial : ResourcesReference<Material>
{
}

[Serializable]
public class ResourcesReferenceAudioClip : ResourcesReference<UnityEngine.AudioClip>
{
}
[Serializable]
public class ResourcesReferenceAnimationClip : ResourcesReference<UnityEngine.AnimationClip>
{
}
[Serializable]
public class ResourcesReferenceAnimatorController : ResourcesReference<UnityEngine.RuntimeAnimatorController>
{
}

[Serializable]
public class ResourcesReferenceMesh : ResourcesReference<UnityEngine.Mesh>
{
}

[Serializable]
public class ResourcesReferencePrefab : ResourcesReference<UnityEngine.GameObject>
{
}

#endregion

#region Asset References
[Serializable]
public class AssetReferenceAudioClip : AssetReference<UnityEngine.AudioClip>
{
}

[Serializable]
public class AssetReferencePrefab : AssetReference<UnityEngine.GameObject>
{
}    

[Serializable]
public class AssetReferenceSprite : AssetReference<UnityEngine.Sprite>
{
}

#endregion
