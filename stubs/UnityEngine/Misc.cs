// Stand-in for small Unity engine statics: CrashReport (the native crash reports of earlier runs: this player
// never crashes natively, so there are none), AndroidJavaClass/AndroidJavaObject (the bridge to Android's Java
// classes: there is no Java VM here, so calls do nothing and return their type's default) and GUIUtility
// (IMGUI's coordinate helpers: no GUI clip or matrix is in force, so GUI points are screen points).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class CrashReport
    {
        static readonly List<CrashReport> s_reports = new List<CrashReport>();
        public readonly string text;
        CrashReport(string text) { this.text = text; }
        public static CrashReport[] reports { get { return s_reports.ToArray(); } }
        public void Remove() { s_reports.Remove(this); }
    }

    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
        public FieldType GetStatic<FieldType>(string fieldName) { return default(FieldType); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class GUIUtility
    {
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) { return guiPoint; }
    }
}
