namespace LitJson {
    /// <summary>
    /// The same shapes as the SoltaVex.ThirdParty.LitJson delegates, but distinct types that cannot
    /// be swapped for them.
    /// </summary>
    internal delegate void ExporterFunc (object obj, JsonWriter writer);
    public delegate void ExporterFunc<T> (T obj, JsonWriter writer);

    internal delegate object FactoryFunc ();
    public delegate T FactoryFunc<T> ();

    internal delegate object ImporterFunc (object input);
    public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
