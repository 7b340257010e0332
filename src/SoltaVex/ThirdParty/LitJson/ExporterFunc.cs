/*
 * Delegate shapes for exporting to a JsonWriter, creating instances and converting input, each in
 * internal untyped and public generic form.
 */
namespace SoltaVex.ThirdParty.LitJson {
    internal delegate void ExporterFunc (object obj, JsonWriter writer);
    public delegate void ExporterFunc<T> (T obj, JsonWriter writer);

    internal delegate object FactoryFunc ();
    public delegate T FactoryFunc<T> ();

    internal delegate object ImporterFunc (object input);
    public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
