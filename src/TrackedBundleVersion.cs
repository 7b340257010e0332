/*
 * Keeps a fixed, in-code record of the app's build versions. Each version is a static
 * TrackedBundleVersionInfo built from a version string and a number. A single shared Instance
 * collects them in order into history, and current points at the latest entry. Static properties
 * expose the current entry and a fixed Android bundle version code. The class depends on C#
 * running static field initializers in textual order, so every version field must be ready before
 * Instance is constructed.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

/// <summary>
/// All version data lives in static readonly fields shared by the type; only history and current
/// belong to an instance.
/// </summary>
public class TrackedBundleVersion
{
    public static readonly string bundleIdentifier = "com.SYDEREL.questforbuds";
    /// <summary>
    /// The second argument runs from 0 upward by one in declaration order, 0 through 59. The
    /// constructor adds entries in the same order, so an entry's position in history equals that
    /// number.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_0_2_0 = new TrackedBundleVersionInfo( "0.2.0", 0 );
    public static readonly TrackedBundleVersionInfo Version_0_2_1 = new TrackedBundleVersionInfo( "0.2.1", 1 );
    public static readonly TrackedBundleVersionInfo Version_0_2_2 = new TrackedBundleVersionInfo( "0.2.2", 2 );
    public static readonly TrackedBundleVersionInfo Version_0_2_3 = new TrackedBundleVersionInfo( "0.2.3", 3 );
    public static readonly TrackedBundleVersionInfo Version_0_2_4 = new TrackedBundleVersionInfo( "0.2.4", 4 );
    public static readonly TrackedBundleVersionInfo Version_0_2_5 = new TrackedBundleVersionInfo( "0.2.5", 5 );
    public static readonly TrackedBundleVersionInfo Version_0_2_6 = new TrackedBundleVersionInfo( "0.2.6", 6 );
    public static readonly TrackedBundleVersionInfo Version_0_2_7 = new TrackedBundleVersionInfo( "0.2.7", 7 );
    public static readonly TrackedBundleVersionInfo Version_0_2_8 = new TrackedBundleVersionInfo( "0.2.8", 8 );
    public static readonly TrackedBundleVersionInfo Version_0_2_9 = new TrackedBundleVersionInfo( "0.2.9", 9 );
    public static readonly TrackedBundleVersionInfo Version_0_2_10 = new TrackedBundleVersionInfo( "0.2.10", 10 );
    public static readonly TrackedBundleVersionInfo Version_0_2_11 = new TrackedBundleVersionInfo( "0.2.11", 11 );
    public static readonly TrackedBundleVersionInfo Version_0_3_0 = new TrackedBundleVersionInfo( "0.3.0", 12 );
    /// <summary>
    /// "0.3" sits after "0.3.0" with its own number, 13; the two strings are distinct entries.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_0_3 = new TrackedBundleVersionInfo( "0.3", 13 );
    public static readonly TrackedBundleVersionInfo Version_0_3_1 = new TrackedBundleVersionInfo( "0.3.1", 14 );
    public static readonly TrackedBundleVersionInfo Version_0_4_0 = new TrackedBundleVersionInfo( "0.4.0", 15 );
    public static readonly TrackedBundleVersionInfo Version_0_5_0dev1 = new TrackedBundleVersionInfo( "0.5.0-dev1", 16 );
    public static readonly TrackedBundleVersionInfo Version_0_5_0dev2 = new TrackedBundleVersionInfo( "0.5.0-dev2", 17 );
    public static readonly TrackedBundleVersionInfo Version_0_4_9_0dev = new TrackedBundleVersionInfo( "0.4.9.0-dev", 18 );
    public static readonly TrackedBundleVersionInfo Version_0_4_9_1dev = new TrackedBundleVersionInfo( "0.4.9.1-dev", 19 );
    public static readonly TrackedBundleVersionInfo Version_0_4_9_2dev = new TrackedBundleVersionInfo( "0.4.9.2-dev", 20 );
    public static readonly TrackedBundleVersionInfo Version_0_4_9_3dev = new TrackedBundleVersionInfo( "0.4.9.3-dev", 21 );
    public static readonly TrackedBundleVersionInfo Version_0_4_9_4dev = new TrackedBundleVersionInfo( "0.4.9.4-dev", 22 );
    public static readonly TrackedBundleVersionInfo Version_0_4_9_5dev = new TrackedBundleVersionInfo( "0.4.9.5-dev", 23 );
    public static readonly TrackedBundleVersionInfo Version_0_4_9_6dev = new TrackedBundleVersionInfo( "0.4.9.6-dev", 24 );
    public static readonly TrackedBundleVersionInfo Version_0_4_9_7dev = new TrackedBundleVersionInfo( "0.4.9.7-dev", 25 );
    public static readonly TrackedBundleVersionInfo Version_0_5_0 = new TrackedBundleVersionInfo( "0.5.0", 26 );
    public static readonly TrackedBundleVersionInfo Version_0_5_1 = new TrackedBundleVersionInfo( "0.5.1", 27 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_1dev = new TrackedBundleVersionInfo( "0.5.9.1-dev", 28 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_2dev = new TrackedBundleVersionInfo( "0.5.9.2-dev", 29 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_3dev = new TrackedBundleVersionInfo( "0.5.9.3-dev", 30 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_4dev = new TrackedBundleVersionInfo( "0.5.9.4-dev", 31 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_5dev = new TrackedBundleVersionInfo( "0.5.9.5-dev", 32 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_6dev = new TrackedBundleVersionInfo( "0.5.9.6-dev", 33 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_7dev = new TrackedBundleVersionInfo( "0.5.9.7-dev", 34 );
    /// <summary>
    /// These two released versions sit between runs of 0.5.9.x dev entries, and their numbers, 35
    /// and 36, still follow declaration order.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_0_5_2 = new TrackedBundleVersionInfo( "0.5.2", 35 );
    public static readonly TrackedBundleVersionInfo Version_0_5_3 = new TrackedBundleVersionInfo( "0.5.3", 36 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_8dev = new TrackedBundleVersionInfo( "0.5.9.8-dev", 37 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_9dev = new TrackedBundleVersionInfo( "0.5.9.9-dev", 38 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_10dev = new TrackedBundleVersionInfo( "0.5.9.10-dev", 39 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_11dev = new TrackedBundleVersionInfo( "0.5.9.11-dev", 40 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_12dev = new TrackedBundleVersionInfo( "0.5.9.12-dev", 41 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_13dev = new TrackedBundleVersionInfo( "0.5.9.13-dev", 42 );
    public static readonly TrackedBundleVersionInfo Version_0_5_5 = new TrackedBundleVersionInfo( "0.5.5", 43 );
    public static readonly TrackedBundleVersionInfo Version_0_5_6 = new TrackedBundleVersionInfo( "0.5.6", 44 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_14dev = new TrackedBundleVersionInfo( "0.5.9.14-dev", 45 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_15dev = new TrackedBundleVersionInfo( "0.5.9.15-dev", 46 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_16dev = new TrackedBundleVersionInfo( "0.5.9.16-dev", 47 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_17dev = new TrackedBundleVersionInfo( "0.5.9.17-dev", 48 );
    public static readonly TrackedBundleVersionInfo Version_0_5_9_18dev = new TrackedBundleVersionInfo( "0.5.9.18-dev", 49 );
    public static readonly TrackedBundleVersionInfo Version_0_6_0 = new TrackedBundleVersionInfo( "0.6.0", 50 );
    public static readonly TrackedBundleVersionInfo Version_0_6_0_1dev = new TrackedBundleVersionInfo( "0.6.0.1-dev", 51 );
    public static readonly TrackedBundleVersionInfo Version_0_6_0_2dev = new TrackedBundleVersionInfo( "0.6.0.2-dev", 52 );
    public static readonly TrackedBundleVersionInfo Version_0_6_0_3dev = new TrackedBundleVersionInfo( "0.6.0.3-dev", 53 );
    public static readonly TrackedBundleVersionInfo Version_0_6_0_4dev = new TrackedBundleVersionInfo( "0.6.0.4-dev", 54 );
    public static readonly TrackedBundleVersionInfo Version_0_6_2_0dev = new TrackedBundleVersionInfo( "0.6.2.0-dev", 55 );
    public static readonly TrackedBundleVersionInfo Version_0_7_0_0dev = new TrackedBundleVersionInfo( "0.7.0.0-dev", 56 );
    public static readonly TrackedBundleVersionInfo Version_0_7_0_0 = new TrackedBundleVersionInfo( "0.7.0.0", 57 );
    public static readonly TrackedBundleVersionInfo Version_0_7_0 = new TrackedBundleVersionInfo( "0.7.0", 58 );
    public static readonly TrackedBundleVersionInfo Version_0_7_1 = new TrackedBundleVersionInfo( "0.7.1", 59 );
    /// <summary>
    /// Must stay below every Version_ field. Static initializers run top to bottom, so if this ran
    /// first the constructor would add nulls to history and current would start as null.
    /// </summary>
    public static readonly TrackedBundleVersion Instance = new TrackedBundleVersion();

    /// <summary>
    /// Non-generic ArrayList, so readers get object and must cast each item to
    /// TrackedBundleVersionInfo. It is public and writable, so any caller can change it for every
    /// user of Instance.
    /// </summary>
    public ArrayList history = new ArrayList();
    /// <summary>
    /// Instance field initializers run before the constructor body, so current already holds
    /// Version_0_7_1 when the constructor adds it as the last history entry. Reassigning it later
    /// changes Current but not history.
    /// </summary>
    public TrackedBundleVersionInfo current = Version_0_7_1;

    /// <summary>
    /// Public, so other instances can be created. Each one builds its own 60-entry history, while
    /// the static Current property reads only Instance.
    /// </summary>
    public TrackedBundleVersion()
    {
        // Entries are added one per version field, lowest number first. A new version needs
        // several steps to keep positions and numbers in step: a new field with the next number
        // above Instance, the old current field added here before current, and current pointed at
        // the new field.
        history.Add( Version_0_2_0 );
        history.Add( Version_0_2_1 );
        history.Add( Version_0_2_2 );
        history.Add( Version_0_2_3 );
        history.Add( Version_0_2_4 );
        history.Add( Version_0_2_5 );
        history.Add( Version_0_2_6 );
        history.Add( Version_0_2_7 );
        history.Add( Version_0_2_8 );
        history.Add( Version_0_2_9 );
        history.Add( Version_0_2_10 );
        history.Add( Version_0_2_11 );
        history.Add( Version_0_3_0 );
        history.Add( Version_0_3 );
        history.Add( Version_0_3_1 );
        history.Add( Version_0_4_0 );
        history.Add( Version_0_5_0dev1 );
        history.Add( Version_0_5_0dev2 );
        history.Add( Version_0_4_9_0dev );
        history.Add( Version_0_4_9_1dev );
        history.Add( Version_0_4_9_2dev );
        history.Add( Version_0_4_9_3dev );
        history.Add( Version_0_4_9_4dev );
        history.Add( Version_0_4_9_5dev );
        history.Add( Version_0_4_9_6dev );
        history.Add( Version_0_4_9_7dev );
        history.Add( Version_0_5_0 );
        history.Add( Version_0_5_1 );
        history.Add( Version_0_5_9_1dev );
        history.Add( Version_0_5_9_2dev );
        history.Add( Version_0_5_9_3dev );
        history.Add( Version_0_5_9_4dev );
        history.Add( Version_0_5_9_5dev );
        history.Add( Version_0_5_9_6dev );
        history.Add( Version_0_5_9_7dev );
        history.Add( Version_0_5_2 );
        history.Add( Version_0_5_3 );
        history.Add( Version_0_5_9_8dev );
        history.Add( Version_0_5_9_9dev );
        history.Add( Version_0_5_9_10dev );
        history.Add( Version_0_5_9_11dev );
        history.Add( Version_0_5_9_12dev );
        history.Add( Version_0_5_9_13dev );
        history.Add( Version_0_5_5 );
        history.Add( Version_0_5_6 );
        history.Add( Version_0_5_9_14dev );
        history.Add( Version_0_5_9_15dev );
        history.Add( Version_0_5_9_16dev );
        history.Add( Version_0_5_9_17dev );
        history.Add( Version_0_5_9_18dev );
        history.Add( Version_0_6_0 );
        history.Add( Version_0_6_0_1dev );
        history.Add( Version_0_6_0_2dev );
        history.Add( Version_0_6_0_3dev );
        history.Add( Version_0_6_0_4dev );
        history.Add( Version_0_6_2_0dev );
        history.Add( Version_0_7_0_0dev );
        history.Add( Version_0_7_0_0 );
        history.Add(Version_0_7_0);
        // Adds whatever current holds, so the last history entry matches current as constructed.
        history.Add( current );
    }

    /// <summary>
    /// Reads through the shared Instance, so first use runs the static initializers, and any later
    /// assignment to Instance.current shows up here.
    /// </summary>
    public static TrackedBundleVersionInfo Current {
        get { return Instance.current; }
    }

    /// <summary>
    /// A fixed literal, independent of current; moving current to a new version does not change it.
    /// </summary>
    public static int CurrentAndroidBundleVersionCode {
        get {
            return 7010;
        }
    }
}
