/*
 * JSON value kinds, None 0 through Boolean 6, numbers split into Natural and Real.
 */
namespace SoltaVex.ThirdParty.LitJson {
    public enum JsonType {
        None,
        Object,
        Array,
        String,
        Natural,
        Real,
        Boolean
    }
}
