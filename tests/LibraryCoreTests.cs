/*
 * Exercises the SoltaVex.Core and root utility classes one at a time, from file saving, text
 * formats and serializable wrappers to math helpers, the string cipher and two small scene
 * controllers. Each test inherits GameTestBase, so it starts with a reset Engine and its own
 * DataPath folder, which the file-writing tests use. The controller tests fill private serialized
 * fields through the base class's Set helper, then step frames with Engine.Run so the components'
 * per-frame code runs. Some helpers come in through the static import of LibraryElriNixTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using SoltaVex.Core;
using SoltaVex.Services.ABTests;
using SoltaVex.Services.Notifications;
using UnityEngine;
using UnityStandIn;
using Xunit;
using static Tests.LibraryElriNixTests;

namespace Tests
{
    /// <summary>The SoltaVex.Core and root utility library parts that are in the build.</summary>
    public class LibraryCoreTests : GameTestBase
    {
        #region AssetBundleSave

        [Fact]
        public void AssetBundleSaveWritesBundleAndManifestOnlyWhenBothArePresent()
        {
            string path = Path.Combine(DataPath, "cards");
            // With empty manifest text or a null byte array nothing is written, not even the half
            // that is present.
            new AssetBundleSave(path, new byte[] { 1, 2, 3 }, "").Save();
            new AssetBundleSave(path, null, "manifest").Save();
            Assert.False(File.Exists(path) || File.Exists(path + ".manifest"));

            // A second save over an existing bundle replaces both files: only the shorter new
            // bytes and the new manifest text remain, with nothing left over from the first write.
            new AssetBundleSave(path, new byte[] { 9, 9, 9, 9 }, "old").Save();
            new AssetBundleSave(path, new byte[] { 1, 2 }, "ManifestFileVersion: 0").Save();
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(path));
            Assert.Equal("ManifestFileVersion: 0", File.ReadAllText(path + AssetBundleSave.MANIFEST_EXTENSION));
        }

        #endregion

        #region ABTestArgs

        [Fact]
        public void ABTestArgsRoundTripThroughTextAndMatchByUrlOnly()
        {
            var args = new ABTestArgs("http://127.0.0.1/ab.json", 1500000000L);
            // The text form is the URL, a double bar, then the timeout number.
            string line = ABTestArgs.Serialized(args);
            Assert.Equal("http://127.0.0.1/ab.json||1500000000", line);
            var back = ABTestArgs.Deserialized(line);
            Assert.Equal(args._url, back._url);
            Assert.Equal(args._timeout, back._timeout);

            // An unparsable timeout becomes 0 instead of throwing, but text with no double bar at
            // all throws IndexOutOfRangeException.
            var unparsable = ABTestArgs.Deserialized("a||soon");
            Assert.Equal(0L, unparsable._timeout);
            // Equals takes two arguments and compares only their URLs, so a different timeout
            // still counts as equal.
            Assert.True(args.Equals(args, new ABTestArgs(args._url, 1L)));
            Assert.False(args.Equals(args, unparsable));
            Assert.Throws<IndexOutOfRangeException>(() => ABTestArgs.Deserialized("no separator"));
        }

        #endregion

        #region Serializable containers

        [Fact]
        public void SerializableDictionaryAddsLooksUpAndRemovesKeepingPairsAligned()
        {
            // Pairs keep insertion order, and a removal closes the gap, as the enumeration after
            // removing "a" shows.
            var dict = new SerializableDictionary<string, int> { { "a", 1 }, { "b", 2 }, { "c", 3 } };
            Assert.Equal(2, dict["b"]);
            dict["b"] = 20;
            // Unlike Dictionary, the indexer setter only updates an existing key and throws on a
            // new one; Add throws ArgumentException on a duplicate.
            Assert.Throws<KeyNotFoundException>(() => dict["z"] = 1);       // the indexer cannot add
            Assert.Throws<KeyNotFoundException>(() => dict["z"]);
            Assert.Throws<ArgumentException>(() => dict.Add("a", 5));
            Assert.True(dict.TryGetValue("b", out int b) && b == 20);
            Assert.False(dict.TryGetValue("z", out int z));

            Assert.True(dict.Remove("a"));
            Assert.False(dict.Remove("a"));
            Assert.Equal(new[] { "b=20", "c=3" }, dict.Select(kv => kv.Key + "=" + kv.Value));
            Assert.True(dict.ContainsValue(3) && !dict.ContainsKey("a"));
            var copy = new KeyValuePair<string, int>[3];
            // CopyTo starts at index 1, so the two remaining pairs land in slots 1 and 2 and slot
            // 0 keeps its default.
            dict.CopyTo(copy, 1);
            Assert.Equal("c", copy[2].Key);
        }

        /// <summary>
        /// Holds both serializable wrappers as fields so they can go through JsonUtility together.
        /// </summary>
        [Serializable]
        class Timed
        {
            [SerializeField] public SerializableTimeSpan cooldown;
            [SerializeField] public TypeReference kind = new TypeReference();
        }

        [Fact]
        public void SerializableTimeSpanKeepsWholeSecondsThroughJson()
        {
            // The implicit conversion drops the 500 ms and keeps whole seconds only, so the span
            // equals 1 day 2 h 3 min 4 s.
            SerializableTimeSpan span = new TimeSpan(1, 2, 3, 4, 500);
            Assert.Equal(0, span.milliseconds);
            Assert.Equal(new TimeSpan(1, 2, 3, 4), (TimeSpan)span);
            Assert.True(span < new TimeSpan(1, 2, 3, 5) && span > TimeSpan.Zero);
            // Comparisons and arithmetic accept TimeSpan operands directly; 4 s plus 2 s gives 6
            // s.
            Assert.Equal(new TimeSpan(1, 2, 3, 6), span + TimeSpan.FromSeconds(2));

            // The JSON round trip keeps the whole-second value.
            var back = JsonUtility.FromJson<Timed>(JsonUtility.ToJson(new Timed { cooldown = span }));
            Assert.True(back.cooldown == new TimeSpan(1, 2, 3, 4));
            Assert.Equal(span, back.cooldown);
        }

        [Fact]
        public void TypeReferenceResolvesItsStoredNameAfterSerialization()
        {
            var timed = new Timed();
            timed.kind.type = typeof(ElriNix.EtPoint);
            // The stored type name survives JSON and resolves to the same Type through the
            // explicit cast.
            var back = JsonUtility.FromJson<Timed>(JsonUtility.ToJson(timed));
            Assert.Equal(typeof(ElriNix.EtPoint), (Type)back.kind);

            // A name that matches no loaded type gives a null type instead of throwing, while
            // assigning null to type throws NullReferenceException.
            var unknown = JsonUtility.FromJson<TypeReference>("{\"_typeName\":\"No.Such.Type, Nowhere\"}");
            Assert.Null(unknown.type);
            Assert.Throws<NullReferenceException>(() => timed.kind.type = null);
        }

        public interface IGreeter { }
        class PlainGreeter : IGreeter { }
        public class AssetGreeter : ScriptableObject, IGreeter { }

        [Fact]
        public void SerializedInterfaceKeepsOnlyUnityObjectImplementations()
        {
            // Only the ScriptableObject implementation survives a serialize and deserialize pass;
            // the plain C# implementation comes back null.
            var asset = ScriptableObject.CreateInstance<AssetGreeter>();
            var kept = new SerializedInterface<IGreeter>(asset);
            var lost = new SerializedInterface<IGreeter>(new PlainGreeter());
            foreach (ISerializationCallbackReceiver r in new ISerializationCallbackReceiver[] { kept, lost })
            {
                r.OnBeforeSerialize();
                r.OnAfterDeserialize();
            }
            Assert.Same(asset, kept.AsInteface());
            Assert.Null(lost.AsInteface());
            // GetInterfaceType reports the generic argument, not the concrete class.
            Assert.Equal(typeof(IGreeter), kept.GetInterfaceType());
        }

        /// <summary>
        /// This empty receiver only gives the writeDictionary and readDictionary helpers an
        /// instance to be called on.
        /// </summary>
        class DictHolder : ISerializationCallbackReceiver
        {
            public void OnBeforeSerialize() { }
            public void OnAfterDeserialize() { }
        }

        [Fact]
        public void SerializationCallbackDictionaryHelpersWriteAndReadPairedArrays()
        {
            var holder = new DictHolder();
            string[] keys = null; int[] values = null;
            // writeDictionary fills the two ref arrays in the dictionary's enumeration order,
            // creating them from null.
            holder.writeDictionary(new Dictionary<string, int> { { "x", 1 }, { "y", 2 } }, ref keys, ref values);
            Assert.Equal(new[] { "x", "y" }, keys);
            Assert.Equal(new[] { 1, 2 }, values);

            var dict = new Dictionary<string, int> { { "stale", 9 } };
            // readDictionary replaces the old content, so "stale" is gone; duplicate keys in the
            // arrays throw ArgumentException.
            holder.readDictionary(ref dict, keys, values);
            Assert.Equal(new Dictionary<string, int> { { "x", 1 }, { "y", 2 } }, dict);
            Assert.Throws<ArgumentException>(() => holder.readDictionary(ref dict, new[] { "a", "a" }, new[] { 1, 2 }));
        }

        #endregion

        #region ListExtensions / TimeUtils / Point

        [Fact]
        public void ListShuffleReordersInPlaceKeepingEveryItem()
        {
            // With 30 items, an unchanged order after shuffling has odds of 1 in 30 factorial, so
            // NotEqual works as a check that the order changed.
            var original = Enumerable.Range(0, 30).ToList();
            var list = new List<int>(original);
            list.Shuffle();
            Assert.Equal(original, list.OrderBy(x => x));
            Assert.NotEqual(original, list);
            // A single-item list comes back as it was.
            var one = new List<int> { 5 };
            one.Shuffle();
            Assert.Equal(new[] { 5 }, one);
        }

        [Fact]
        public void TimeUtilsConvertsUnixTimeStampsInUtc()
        {
            // The expected seconds are taken before the calls, so each result must fall within two
            // seconds after that.
            long before = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            long seconds = TimeUtils.GetUnixTimeStampInSeconds();
            long millis = TimeUtils.GetUnixTimeStampInMilliseconds();
            Assert.InRange(seconds, before, before + 2);
            Assert.InRange(millis / 1000, seconds, seconds + 2);

            // 86400.5 s is one day and half a second after the epoch; the fraction survives as 500
            // ms and the Kind is UTC.
            var date = TimeUtils.UnixTimeStampToDateTime(86400.5);
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, 500, DateTimeKind.Utc), date);
            Assert.Equal(DateTimeKind.Utc, date.Kind);
            Assert.InRange((TimeUtils.UnixTimeStampToDateTime(seconds) - DateTime.UtcNow).TotalSeconds, -3, 1);
        }

        [Fact]
        public void PointMeasuresChebyshevDistanceTurnsRightAndClampsAxes()
        {
            // Distance is the larger of the two axis differences: (0,0) to (3,1) gives max(3,1)=3,
            // and (2,-1) to (-2,2) gives max(4,3)=4.
            Assert.Equal(3, new Point(0, 0).DistanceTo(new Point(3, 1)));
            Assert.Equal(4, new Point(2, -1).DistanceTo(new Point(-2, 2)));
            // GetRight turns (x,y) into (y,-x), a quarter turn clockwise: (1,0) gives (0,-1), and
            // the diagonal (1,1) gives (1,-1).
            Assert.Equal(new Point(0, -1), new Point(1, 0).GetRight());
            Assert.Equal(new Point(1, 0), new Point(0, 1).GetRight());
            Assert.Equal(new Point(1, -1), new Point(1, 1).GetRight());
            Assert.Equal(new Point(-1, -1), new Point(1, -1).GetRight());

            // Each axis maps to its sign, so (5,-2) becomes (1,-1); normalized returns the result,
            // while Normalize changes p itself.
            var p = new Point(5, -2);
            Assert.Equal(new Point(1, -1), p.normalized);
            p.Normalize();
            Assert.Equal(new Point(1, -1), p);

            // The comparisons require every axis to hold, so (0,1) and (1,0) are neither <= nor >=
            // each other. Comparing with an int tests each axis against it, as in (2,3) >= 2.
            Assert.False(new Point(0, 1) <= new Point(1, 0) || new Point(0, 1) >= new Point(1, 0));
            Assert.True(new Point(1, 1) < new Point(2, 2) && new Point(2, 3) >= 2);
        }

        #endregion

        #region Geometry / transform / texture / component utilities

        [Fact]
        public void TransformMatrixRoundTripsPositionRotationAndScale()
        {
            var source = new GameObject("source").transform;
            source.localPosition = new Vector3(1f, 2f, 3f);
            source.localRotation = Quaternion.Euler(0f, 90f, 30f);
            source.localScale = new Vector3(2f, 1f, 0.5f);
            // GetMatrix packs local position, rotation and scale. SetTransformFromMatrix writes
            // them back as local values, so the target's parent does not change the result.
            var matrix = source.GetMatrix();

            var target = new GameObject("target").transform;
            target.SetParent(new GameObject("parent").transform);
            target.SetTransformFromMatrix(matrix);
            Assert.True(source.localPosition == target.localPosition);
            // Rotation is compared by angle within 0.01 degrees because the matrix round trip is
            // floating point.
            Assert.True(Quaternion.Angle(source.localRotation, target.localRotation) < 0.01f);
            Assert.True(source.localScale == target.localScale);

            matrix.Decompose(out Vector3 pos, out Quaternion rot, out Vector3 scale);
            Assert.True(pos == new Vector3(1f, 2f, 3f) && scale == new Vector3(2f, 1f, 0.5f));
            Assert.True(Quaternion.Angle(source.localRotation, rot) < 0.01f);
            // GetScale returns the axis lengths, so the mirrored -2 on x comes back as 2.
            Assert.True(Matrix4x4.Scale(new Vector3(-2f, 1f, 1f)).GetScale() == new Vector3(2f, 1f, 1f));   // mirrored comes back positive
            Assert.Equal(new Vector3(4f, 5f, 6f), new Vector2(4f, 5f).ToVector3(6f));
        }

        [Fact]
        public void FindDeepChildSearchesEveryLevel()
        {
            var root = new GameObject("root").transform;
            var a = new GameObject("a").transform; a.SetParent(root);
            var b = new GameObject("b").transform; b.SetParent(root);
            var deep = new GameObject("deep").transform; deep.SetParent(b);
            var deeper = new GameObject("leaf").transform; deeper.SetParent(deep);
            // A bare name is found at any depth, a slash path is followed down from the root, and
            // a name with no match returns null.
            Assert.Same(deeper, root.FindDeepChild("leaf"));
            Assert.Same(deep, root.FindDeepChild("b/deep"));
            Assert.Null(root.FindDeepChild("missing"));
        }

        [Fact]
        public void MultiplyWithColorTintsANewTextureAndLeavesTheSource()
        {
            var source = new Texture2D(2, 1);
            source.SetPixels(new[] { new Color(1f, 0.5f, 0.2f, 1f), Color.white });
            // Every channel, alpha included, is multiplied: (1,0.5,0.2,1) times (0.5,1,0.5,0.5)
            // gives (0.5,0.5,0.1,0.5).
            var tinted = source.MultiplyWithColor(new Color(0.5f, 1f, 0.5f, 0.5f));
            Assert.NotSame(source, tinted);
            Assert.Equal(2, tinted.width);
            Assert.Equal(new[] { new Color(0.5f, 0.5f, 0.1f, 0.5f), new Color(0.5f, 1f, 0.5f, 0.5f) }, tinted.GetPixels());
            // The source texture keeps its own pixels.
            Assert.Equal(Color.white, source.GetPixel(1, 0));
        }

        /// <summary>
        /// Mixes a public field, a private serialized field behind a property and an auto-property,
        /// so CopyTo is checked on each kind.
        /// </summary>
        public class Settings : MonoBehaviour
        {
            public int level;
            [SerializeField] private string _label;
            public string label { get { return _label; } set { _label = value; } }
            public float speed { get; set; }
        }

        [Fact]
        public void ComponentCopyToCopiesFieldsAndPropertiesButNotTheName()
        {
            var from = new GameObject("from").AddComponent<Settings>();
            from.level = 4; from.label = "gold"; from.speed = 1.5f;
            var target = new GameObject("target");
            var existing = target.AddComponent<Settings>();

            // With false, CopyTo reuses the Settings already on the target; with true it adds a
            // second one. Neither call renames the target, and a null source returns null.
            var copy = from.CopyTo<Settings>(target, false);
            Assert.Same(existing, copy);
            Assert.Same(target, copy.gameObject);
            Assert.Equal(4, copy.level);
            Assert.Equal("gold", copy.label);
            Assert.Equal(1.5f, copy.speed);
            Assert.Equal("target", target.name);

            var added = from.CopyTo<Settings>(target, true);
            Assert.NotSame(existing, added);
            Assert.Equal(2, target.GetComponents<Settings>().Length);
            Assert.Null(((Component)null).CopyTo<Settings>(target, false));
        }

        #endregion

        #region NotificationUtils

        [Fact]
        public void NotificationUtilsNeverReportsRemoteRegistration()
        {
            // The call is expected to return false here.
            Assert.False(NotificationUtils.IsRegisteredForRemoteNotifications());
        }

        #endregion

        #region CSVUtility

        [Fact]
        public void CsvJoinQuotesEveryCellAndSplitHonoursQuotedCommas()
        {
            // JoinCSV wraps every cell in quotes, the empty one too, so the comma inside "b,c"
            // stays part of that cell.
            Assert.Equal("\"a\",\"b,c\",\"\"", CSVUtility.JoinCSV(new[] { "a", "b,c", "" }));
            Assert.Equal(new[] { "a", "b,c", "" }, CSVUtility.SplitCSV(CSVUtility.JoinCSV(new[] { "a", "b,c", "" })));
            // SplitCSV also accepts unquoted cells and strips the quotes; a trailing comma yields
            // a last empty cell, and an empty line yields one empty cell.
            Assert.Equal(new[] { "x", "y z", "" }, CSVUtility.SplitCSV("x,\"y z\","));
            Assert.Equal(new[] { "" }, CSVUtility.SplitCSV(""));
        }

        [Fact]
        public void CsvEscapeDoublesQuotesAndUnescapeUndoesIt()
        {
            // EscapeCSV doubles the inner quote and wraps the cell in quotes. UnescapeCSV undoes
            // this only when both ends are quoted.
            Assert.Equal("\"a\"\"b\"", CSVUtility.EscapeCSV("a\"b"));
            Assert.Equal("a\"b", CSVUtility.UnescapeCSV("\"a\"\"b\""));
            Assert.Equal("\"open", CSVUtility.UnescapeCSV("\"open"));      // one-sided quote stays
        }

        #endregion

        #region StringCipher

        [Fact]
        public void StringCipherRoundTripsWithFreshSaltAndIvEachTime()
        {
            // The non-ASCII characters check that the text survives the string-to-bytes conversion
            // in both directions.
            const string plain = "{\"gems\":120,\"name\":\"Ünïcode ✓\"}";
            string first = StringCipher.Encrypt(plain, "player-1");
            string second = StringCipher.Encrypt(plain, "player-1");
            // The same text and passphrase encrypt to different output each time because the salt
            // and IV are fresh, yet both decrypt.
            Assert.NotEqual(first, second);
            Assert.Equal(plain, StringCipher.Decrypt(first, "player-1"));
            Assert.Equal(plain, StringCipher.Decrypt(second, "player-1"));

            byte[] raw = Convert.FromBase64String(first);
            // The first 64 bytes are the header, and the ciphertext after it is a whole number of
            // 32-byte blocks.
            Assert.Equal(0, (raw.Length - 64) % 32);                          // salt, IV, then 256-bit blocks
            Assert.True(raw.Length > 64);
            // Empty text encrypts and decrypts back to empty text.
            Assert.Equal("", StringCipher.Decrypt(StringCipher.Encrypt("", "k"), "k"));
        }

        [Fact]
        public void StringCipherRefusesAWrongPassphraseAndBadText()
        {
            // A wrong key yields random padding; about 1 in 256 such blocks still parses, so most must throw
            // and none may give the text back.
            int thrown = 0;
            for (int i = 0; i < 5; i++)
            {
                string cipher = StringCipher.Encrypt("secret save", "right");
                // A wrong-key decrypt that does not throw must still not return the plaintext.
                try { Assert.NotEqual("secret save", StringCipher.Decrypt(cipher, "wrong")); }
                catch (CryptographicException) { thrown++; }
            }
            Assert.True(thrown >= 4);
            // Text that is not Base64 fails while decoding, with FormatException.
            Assert.Throws<FormatException>(() => StringCipher.Decrypt("not base64!", "right"));
        }

        #endregion

        #region DateTimeExtensions

        [Fact]
        public void DateMathClampsToTheDateTimeLimits()
        {
            var day = TimeSpan.FromDays(1);
            var now = new DateTime(2020, 5, 1);
            // Within range, SafeAdd and SafeSubtract act like plain DateTime arithmetic; past
            // either end they stop at MaxValue or MinValue instead of throwing, and a negative
            // span reverses the direction.
            Assert.Equal(new DateTime(2020, 5, 2), now.SafeAdd(day));
            Assert.Equal(new DateTime(2020, 4, 30), now.SafeSubtract(day));
            Assert.Equal(DateTime.MaxValue, DateTime.MaxValue.SafeAdd(day));
            Assert.Equal(DateTime.MinValue, DateTime.MinValue.SafeAdd(-day));
            Assert.Equal(DateTime.MinValue, DateTime.MinValue.SafeSubtract(day));
            Assert.Equal(DateTime.MaxValue, DateTime.MaxValue.SafeSubtract(-day));
        }

        #endregion

        #region TableExtensions

        /// <summary>
        /// Builds a table of cells from comma-separated rows; a row without commas becomes one
        /// cell.
        /// </summary>
        static List<List<string>> Table(params string[] rows)
        {
            return rows.Select(r => r.Split(',').ToList()).ToList();
        }

        /// <summary>
        /// Joins each row with commas, so empty cells show up as adjacent commas.
        /// </summary>
        static string[] Rows(List<List<string>> table)
        {
            return table.Select(r => string.Join(",", r)).ToArray();
        }

        [Fact]
        public void TableCopyWidensThenAddsRowsAndLeavesCellsShortRowsMiss()
        {
            var dest = Table("a,b", "c,d");
            // Copying at 1,1 widens every row to 3 cells (offset 1 plus the widest source row of
            // 2) and adds a third row. Source cells overwrite, and the cell the short row "3"
            // lacks stays empty.
            dest.Copy(Table("1,2", "3"), 1, 1);
            Assert.Equal(new[] { "a,b,", "c,1,2", ",3," }, Rows(dest));

            var empty = Table("a");
            // An empty source adds no rows but still widens the row to two cells.
            empty.Copy(new List<List<string>>(), 2, 0);
            Assert.Equal(new[] { "a," }, Rows(empty));
        }

        [Fact]
        public void TableInsertPushesRowsDownAndCellsRight()
        {
            var dest = Table("a,b", "c,d");
            // Insert at 1,1 adds an empty cell at index 1 to the existing rows and puts the two
            // source rows at index 1, each padded so its value sits in that new column.
            dest.Insert(Table("1", "2"), 1, 1);
            Assert.Equal(new[] { "a,,b", ",1,", ",2,", "c,,d" }, Rows(dest));
        }

        #endregion

        #region ImmutableString / GemsForPayingUsersAfterReset

        [Fact]
        public void ImmutableStringTakesItsValueFromSerializedData()
        {
            // The value comes only from the deserialized _value. The implicit conversion to string
            // reads it, a new instance converts to an empty string, and converting null throws
            // NullReferenceException.
            var text = JsonUtility.FromJson<ImmutableString>("{\"_value\":\"store-key\"}");
            string asString = text;
            Assert.Equal("store-key", asString);
            Assert.Equal("", (string)new ImmutableString());
            Assert.Throws<NullReferenceException>(() => { string s = (ImmutableString)null; });
        }

        [Fact]
        public void GemsRestoreSumsRepeatedIdsAndSkipsMalformedLines()
        {
            // Resources.Load reads files from Engine.resourcesPath, so the test points it at its
            // own folder and restores it in finally for the tests that follow.
            string saved = Engine.resourcesPath;
            try
            {
                Engine.resourcesPath = DataPath;
                // Lines are id,amount with whitespace trimmed. "a" appears twice (5+3=8), " b , 7
                // " counts as b=7, and lines with no comma, three fields, a non-number or an empty
                // id are skipped.
                File.WriteAllText(Path.Combine(DataPath, "gems.txt"), "a,5\n b , 7 \na,3\nbad\nc,1,2\nd,x\n,4\nf,2");
                File.WriteAllText(Path.Combine(DataPath, "other.txt"), "a,100");
                var gems = new GemsForPayingUsersAfterReset();
                // Before loading, every id gives 0; a null asset is ignored, so a later load can
                // still happen.
                Assert.Equal(0, gems.RestoredGems("a"));               // not loaded yet
                gems.LoadData(null);                                    // nothing to load: can load later
                gems.LoadData(Resources.Load<TextAsset>("gems"));

                Assert.Equal(8, gems.RestoredGems("a"));
                Assert.Equal(7, gems.RestoredGems("b"));
                Assert.Equal(2, gems.RestoredGems("f"));
                foreach (var id in new[] { "c", "d", "unknown", "", null })
                    Assert.Equal(0, gems.RestoredGems(id));

                // After one successful load, later calls are ignored, so the 100 for "a" in
                // other.txt does not replace the 8.
                gems.LoadData(Resources.Load<TextAsset>("other"));      // loads once only
                Assert.Equal(8, gems.RestoredGems("a"));
            }
            finally { Engine.resourcesPath = saved; }
        }

        #endregion

        #region ObjectPositionController / RightPanelController

        [Fact]
        public void ObjectPositionControllerLeadsItsObjectAndPutsItBackOnDisable()
        {
            // The leader is created inactive and activated only after Set, so the controlled
            // object is in place when the component becomes enabled.
            var leader = new GameObject("leader");
            leader.SetActive(false);
            var follower = new GameObject("follower");
            follower.transform.position = new Vector3(5f, 5f, 0f);
            var controller = leader.AddComponent<ObjectPositionController>();
            Set(controller, "_controlledObject", follower);
            leader.SetActive(true);

            leader.transform.position = new Vector3(1f, 2f, 3f);
            // One frame moves the follower onto the leader's position.
            Engine.Run(1);
            Assert.Equal(new Vector3(1f, 2f, 3f), follower.transform.position);
            // Disabling puts the follower back at once where it stood before, and later frames no
            // longer move it.
            controller.enabled = false;
            Assert.Equal(new Vector3(5f, 5f, 0f), follower.transform.position);
            leader.transform.position = Vector3.zero;
            Engine.Run(1);
            Assert.Equal(new Vector3(5f, 5f, 0f), follower.transform.position);
        }

        [Fact]
        public void RightPanelHidesCellsWhoseContentsAreInactiveEveryFrame()
        {
            var panel = new GameObject("panel").AddComponent<RightPanelController>();
            // GridCell is a private nested type, so the cells are built by reflection and filled
            // through Set.
            var cellType = typeof(RightPanelController).GetNestedType("GridCell", System.Reflection.BindingFlags.NonPublic);
            var cells = Array.CreateInstance(cellType, 2);
            var grid = new GameObject[2];
            var contents = new GameObject[2];
            for (int i = 0; i < 2; i++)
            {
                var cell = Activator.CreateInstance(cellType, true);
                grid[i] = new GameObject("cell" + i);
                contents[i] = new GameObject("contents" + i);
                contents[i].transform.SetParent(grid[i].transform);
                Set(cell, "gridCellObject", grid[i]);
                Set(cell, "cellContentsObject", contents[i]);
                cells.SetValue(cell, i);
            }
            Set(panel, "_gridCells", cells);

            // Each frame, a cell's grid object is shown or hidden to match whether its contents
            // are active.
            contents[1].SetActive(false);
            Engine.Run(1);
            Assert.True(grid[0].activeSelf);
            Assert.False(grid[1].activeSelf);
            contents[1].SetActive(true);                    // activeSelf counts although its cell is hidden
            Engine.Run(1);
            Assert.True(grid[1].activeSelf);
        }

        #endregion
    }
}
