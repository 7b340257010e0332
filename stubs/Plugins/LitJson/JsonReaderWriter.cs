// Stand-in for the Unity fork of LitJSON's JsonReader and JsonWriter (namespace SoltaVex.ThirdParty.LitJson):
// the LitJson package's reader and writer do the text work; the fork adds TypeHinting, which makes the
// mapper write and read a "__type" hint on objects so they restore as their concrete types.
namespace SoltaVex.ThirdParty.LitJson
{
    public class JsonReader
    {
        internal readonly global::LitJson.JsonReader reader;

        public JsonReader(string jsonText) { reader = new global::LitJson.JsonReader(jsonText); }

        public bool TypeHinting { get; set; }
    }

    public class JsonWriter
    {
        // Not validated, so a lone value (a string, a number) is written as the whole text too.
        internal readonly global::LitJson.JsonWriter writer = new global::LitJson.JsonWriter { Validate = false };

        public bool TypeHinting { get; set; }

        public override string ToString() { return writer.ToString(); }
    }
}
