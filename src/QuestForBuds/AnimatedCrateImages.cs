/*
 * Holds sprite sequences for four crate states (opened, closed, first open, additional open) and
 * steps through one of them frame by frame. Each Start method picks the ImageList whose crateData
 * equals the given crate. If none matches, it falls back to the entry at _defaultCrateIndex. It
 * then resets the cursor to frame 0 and returns that frame. GetNextSprite advances through the
 * same chosen array. A Start call must therefore come before GetNextSprite, and a later Start call
 * replaces the sequence in progress.
 */
using System;
using UnityEngine;

namespace QuestForBuds
{
    [Serializable]
    public class AnimatedCrateImages
    {
        /// <summary>
        /// Pairs one crate with its four frame arrays; filled in through Unity serialization.
        /// </summary>
        [Serializable]
        public class ImageList
        {
            [SerializeField]
            private CdCrateData _crateData;
            [SerializeField]
            private Sprite[] _opened;
            [SerializeField]
            private Sprite[] _closed;

            [SerializeField]
            private Sprite[] _firstOpen;
            [SerializeField]
            private Sprite[] _additionalOpen;

            public CdCrateData crateData
            {
                get { return _crateData; }
            }

            public Sprite[] opened
            {
                get { return _opened; }
            }

            public Sprite[] closed
            {
                get { return _closed; }
            }

            public Sprite[] firstOpen
            {
                get { return _firstOpen; }
            }

            public Sprite[] additionalOpen
            {
                get { return _additionalOpen; }
            }
        }

        [SerializeField]
        private int _defaultCrateIndex;
        [SerializeField]
        private ImageList[] _crateImages;

        /// <summary>
        /// Shared by every Start method and GetNextSprite; holds the array currently being played.
        /// </summary>
        private Sprite[] _currentSprites;
        /// <summary>
        /// A value of -1 means no sequence has been started yet, so GetNextSprite returns null.
        /// </summary>
        private int _currentIndex = -1;

        public ImageList[] crateImages
        {
            get { return _crateImages; }
        }

        public Sprite StartCrateOpened(CdCrateData crateData)
        {
            _currentIndex = 0;
            _currentSprites = null;

            // The first entry whose crateData is equal to the argument wins; later entries with
            // the same crate are never reached.
            for (int i = 0; i < _crateImages.Length; ++i)
            {
                if (crateData == _crateImages[i].crateData)
                {
                    _currentSprites = _crateImages[i].opened;
                    break;
                }
            }

            // This also catches a matching entry whose opened array is null, so an unassigned
            // array falls back to the default entry's frames. The chosen array must hold at least
            // one sprite, since frame 0 is read without a length check.
            if (_currentSprites == null)
                _currentSprites = _crateImages[_defaultCrateIndex].opened;

            return _currentSprites[_currentIndex];
        }

        public Sprite StartCrateClosed(CdCrateData crateData)
        {
            _currentIndex = 0;
            _currentSprites = null;

            for (int i = 0; i < _crateImages.Length; ++i)
            {
                if (crateData == _crateImages[i].crateData)
                {
                    _currentSprites = _crateImages[i].closed;
                    break;
                }
            }

            // Same fallback as StartCrateOpened, applied to the closed frames.
            if (_currentSprites == null)
                _currentSprites = _crateImages[_defaultCrateIndex].closed;

            return _currentSprites[_currentIndex];
        }

        public Sprite StartCrateFirstOpen(CdCrateData crateData)
        {
            _currentIndex = 0;
            _currentSprites = null;

            for (int i = 0; i < _crateImages.Length; ++i)
            {
                if (crateData == _crateImages[i].crateData)
                {
                    _currentSprites = _crateImages[i].firstOpen;
                    break;
                }
            }

            // Same fallback, applied to the firstOpen frames.
            if (_currentSprites == null)
                _currentSprites = _crateImages[_defaultCrateIndex].firstOpen;

            return _currentSprites[_currentIndex];
        }
        
        public Sprite StartCrateAdditionalOpen(CdCrateData crateData)
        {
            _currentIndex = 0;
            _currentSprites = null;

            for (int i = 0; i < _crateImages.Length; ++i)
            {
                if (crateData == _crateImages[i].crateData)
                {
                    _currentSprites = _crateImages[i].additionalOpen;
                    break;
                }
            }

            // Same fallback, applied to the additionalOpen frames.
            if (_currentSprites == null)
                _currentSprites = _crateImages[_defaultCrateIndex].additionalOpen;

            return _currentSprites[_currentIndex];
        }

        /// <summary>
        /// With a 3-frame array, Start returns frame 0, the next two calls return frames 1 and 2,
        /// and every call after that returns null. The index keeps growing past the end on those
        /// calls.
        /// </summary>
        public Sprite GetNextSprite()
        {
            if (_currentSprites == null || _currentIndex < 0)
                return null;

            _currentIndex++;

            if (_currentIndex >= _currentSprites.Length)
                return null;

            return _currentSprites[_currentIndex];
        }
    } 
}
