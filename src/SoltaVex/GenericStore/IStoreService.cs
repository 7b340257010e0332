using System;

namespace SoltaVex.GenericStore
{
	/// <summary>
	/// A place the store saves to and loads from; GenericStore keeps remote and local services apart
	/// by isRemote. Load and Save report through their callbacks, possibly later.
	/// </summary>
	public interface IStoreService
	{
		bool isRemote { get; }
		void Load(Action<GSObject, GSError> onComplete);
		void Save(GSObject data, Action<GSError> onComplete);
	}
}
