using UnityEngine;
using System.Collections.Generic;

namespace 	ElriNix
{
	/// <summary>
	/// Hands out items in random order without repeats until every item has been drawn once, then
	/// refills; the original list is kept apart from the pool still to draw.
	/// </summary>
	public class EtPlaylist<T>
	{
		private	List<T>	_originalList;
		private	List<T>	_playList;
		/// <summary>
		/// Remembered so a refill can keep the item just returned from coming straight back.
		/// </summary>
		private	T		_lastElement = default(T);
		
		public	EtPlaylist(T[] pOriginalList)
		{
			// Both lists are copies, so later changes to the caller's array or list never reach
			// the playlist.
			this._originalList	= new List<T>(pOriginalList);
			this._playList		= new List<T>(pOriginalList);
		}
		
		public	EtPlaylist(List<T> pOriginalList)
		{
			this._originalList	= new List<T>(pOriginalList);
			this._playList		= new List<T>(pOriginalList);
		}
		
		/// <summary>
		/// Indexes the full original list, not the remaining draw pool.
		/// </summary>
		public T this[int pIndex]
		{
			get
			{
				return this._originalList[pIndex];
			}
		}
		
		public int Count
		{
			get
			{
				return _originalList.Count;
			}
		}
		
		/// <summary>
		/// Items left before the next refill; zero means the next draw refills.
		/// </summary>
		public int PlaylistCount
		{
			get
			{
				return _playList.Count;
			}
		}

		/// <summary>
		/// Draws one random remaining item and removes it from the pool. An empty original list
		/// makes Random.Range return 0 and indexing an empty list throws.
		/// </summary>
		public	T		Next()
		{
			// If all elements have been read...
			if	(_playList.Count <= 0)
			{
				// If the list contains more than one element, the _lastElement can be returned as it is not the last and most readable element.
				// If the list contains only one element, the _lastElement can't be returned as it's the only element so we read it once more.
				if (this._originalList.Count > 1)
				{
					// Reset the playlist.
					this._playList = new List<T>(this._originalList);
					// Get the _lastElement.
					T	previousElement = this._lastElement;
					// Remove it from our playList so it won't be return again the next time.
					this._playList.Remove(this._lastElement);
					// Get the next element, which is between [0; this._playList.Count[.
					this._lastElement = Next();
					// Re-add it, now that all has been done.
					this._playList.Add(previousElement);
					
					// Return the last element.
					return this._lastElement;
				}
				else
				{
					// Reset the playlist.
					this._playList = new List<T>(this._originalList);
					// Read the next element, which is actually the first and only one.
					this._lastElement = this.Next();
					// Return it.
					return this._lastElement;
				}
			}
			
			// Random.Range with ints excludes the upper bound, so the index always falls inside
			// the pool.
			int	indexOfNextElement = Random.Range(0, this._playList.Count);
			this._lastElement = this._playList[indexOfNextElement];
			this._playList.RemoveAt(indexOfNextElement);
				
			return this._lastElement;
		}
		
		/// <summary>
		/// Draws like Next but skips the given items where it can; excluded items stay in the pool
		/// for later draws. If nothing else is left it still draws from the original list without
		/// the excluded items.
		/// </summary>
		public	T		NextBut(T[] pExcludeArray)
		{
			List<T>	excludedValues = new List<T>();
			
			// If all elements have been read...
			if	(this._playList.Count <= 0)
			{
				// reload the list
				this._playList = new List<T>(this._originalList);
				// and move the _lastElement to the exclude array, unless it is the only element.
				if (this._originalList.Count > 1)
				{
					this._playList.Remove(this._lastElement);
					excludedValues.Add(this._lastElement);
				}
			}
			
			// Works on a copy, so the pool is not changed until the draw is done.
			List<T>	playlistWithoutExcludeElements = new List<T>(this._playList);
			
			for (int i = 0; i < pExcludeArray.Length; i++)
			{
				// If the playlist contains one of the element specified in the excludeArray...
				if	(playlistWithoutExcludeElements.Contains(pExcludeArray[i]))
				{
					// Remove it from the playlist and put it into the exclude array
					// so we can remove it at the end of this method.
					excludedValues.Add(pExcludeArray[i]);
					// List.Remove drops only the first match, so a duplicate item can remain in
					// the candidates.
					playlistWithoutExcludeElements.Remove(pExcludeArray[i]);
				}
			}
			
			// We need to check if we don't have any element in the playlist.
			// If it's the case, we read the original list, without the excluded element.
			if (playlistWithoutExcludeElements.Count <= 0)
			{
				// Every candidate was excluded, so draw from the whole original list instead.
				playlistWithoutExcludeElements = new List<T>(this._originalList);
				
				// Remove all the excludeElements (small optimization)
				for (int i = 0; i < pExcludeArray.Length; i++)
				{
					playlistWithoutExcludeElements.Remove(pExcludeArray[i]);
					// We add the value into the excludedValues in case it's not already the case.
					// Doing this cause us to cheat a little bit, playing once again a same excluded
					// element in the next part of the function but who care, we need the video to play :)
					if (!excludedValues.Contains(pExcludeArray[i]))
					{
						excludedValues.Add(pExcludeArray[i]);
					}
				}
				
				// Removing the lastElement and the excludeElement from the list
				for (int i = 0; i < excludedValues.Count && playlistWithoutExcludeElements.Count > 1; i++)
				{
					// With two items both excluded the candidates end up empty and the draw
					// throws.
					playlistWithoutExcludeElements.Remove(excludedValues[i]);
				}
			}
			
			// Upper bound is exclusive; with 3 candidates the index is 0, 1 or 2.
			int indexOfNextElement = Random.Range(0, playlistWithoutExcludeElements.Count);
			this._lastElement = playlistWithoutExcludeElements[indexOfNextElement];
			// Cause else we'd cheat by removing it from the list without recording the action in the _playList.
			playlistWithoutExcludeElements.RemoveAt(indexOfNextElement);
			// Re-add the excluded element.
			for (int i = 0; i < excludedValues.Count; i++)
			{
				// Excluded items go back into the pool, so skipping them does not count as playing
				// them.
				playlistWithoutExcludeElements.Add(excludedValues[i]);
			}
			this._playList = new List<T>(playlistWithoutExcludeElements);
	

			return this._lastElement;
		}
		
		public	T		NextBut(List<T> pExcludeList)
		{
			return this.NextBut(pExcludeList.ToArray());
		}

		/// <summary>
		/// The new item joins the original list but not the pool; it can only be drawn after the
		/// next refill.
		/// </summary>
		public	void	Add(T pItem)
		{
			_originalList.Add(pItem);
			_playList.Remove(pItem);
		}
		
		public	void	Remove(T pItem)
		{
			_originalList.Remove(pItem);
			_playList.Remove(pItem);
		}
		
		/// <summary>
		/// Goes through Remove, which drops the first equal item, so with duplicates a different
		/// copy than the one at pIndex may go.
		/// </summary>
		public	void	RemoveAt(int pIndex)
		{
			T	itemAtIndex = _originalList[pIndex];
			this.Remove(itemAtIndex);
		}
		
		/// <summary>
		/// Clears the remembered item, so the first draw after a refill may be anything.
		/// </summary>
		public	void	Reset()
		{
			this._lastElement = default(T);
			this._playList = new List<T>(this._originalList);
		}
	}

}
