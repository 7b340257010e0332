/*
 * Drives the game's UI components frame by frame through the test engine and checks what each one
 * shows: fades, glows, hue shifts, sparkles, floating text, drag and touch input, drag thresholds,
 * camera projection, sprite stages, debug lines, quantity labels and a reward dialog. Each test
 * builds bare GameObjects, fills private serialized fields with Set as a prefab would, then
 * advances time with Engine.Run, RunSeconds or RunUntil. RunUntil returns false when its frame
 * budget runs out, so wrapping it in Assert.True makes a stalled animation fail the test instead
 * of hanging.
 */
using System;
using System.Linq;
using System.Reflection;
using ElriNix;
using QuestForBuds;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>The UI effects, widgets and input components, run over frames through the game's own code.</summary>
    public class UiTests : GameTestBase
    {
        // Sets a serialized field as a prefab would have it.

        static PointerEventData Pointer(float x, float y) { return new PointerEventData(EventSystem.current) { position = new Vector2(x, y) }; }

        /// <summary>
        /// The parent fade lists the child as a nested fade, so the parent's onFadedOut must wait
        /// until the child's image has also reached zero.
        /// </summary>
        [Fact]
        public void FadeUI_FadeOutLowersAlphaOverFramesAndSignalsOnceNestedFadesFinish()
        {
            var parent = new GameObject("fade").AddComponent<FadeUI>();
            var child = new GameObject("nested").AddComponent<FadeUI>();
            var parentImage = new GameObject("a").AddComponent<Image>();
            var childImage = new GameObject("b").AddComponent<Image>();
            // The array is typed as MaskableGraphic so that it matches the field's declared
            // element type rather than Image.
            Set(parent, "_uiElements", new MaskableGraphic[] { parentImage });
            Set(parent, "_nestedFadeElements", new[] { child });
            Set(child, "_uiElements", new MaskableGraphic[] { childImage });
            int fadedOut = 0;
            parent.onFadedOut += () => fadedOut++;

            parent.FadeOut(); // 10 alpha units a second: 1 → 0 in 0.1 s
            Engine.Run(1);
            // At ten alpha units a second, this range means one frame removed between 0.3 and 0.4
            // of alpha.
            Assert.InRange(parentImage.color.a, 0.6f, 0.7f);
            Assert.True(parent.isFading);
            // The counter has to reach exactly one, which shows that the callback fired once and
            // not once per nested element.
            Assert.True(Engine.RunUntil(() => fadedOut == 1, 30));
            Assert.Equal(0f, parentImage.color.a);
            Assert.Equal(0f, childImage.color.a);
            // The child's isFading flag must be false by now, so a nested fade cannot still be
            // running when the parent reports that it has finished.
            Assert.False(child.isFading);

            parent.FadeIn(false); // without animation: set at once, no callback
            Assert.Equal(1f, parentImage.color.a);
            Assert.Equal(1f, childImage.color.a);
        }

        /// <summary>
        /// This test passes as long as Initialize does not throw.
        /// </summary>
        [Fact]
        public void CurrencyReadoutInitializedBeforeTheGameHasLoaded_DoesNotFail()
        {
            new GameObject("readout").AddComponent<CurrencyReadout>().Initialize();   // no user data to show yet
        }

        [Fact]
        public void GlowUI_PlayRunsDelayThenAttackAndFiresOnDone()
        {
            var go = new GameObject("glow");
            var image = go.AddComponent<Image>();
            var glow = go.AddComponent<GlowUI>();
            bool done = false;
            glow.OnDone.AddListener(() => done = true);

            glow.Play(); // defaults: 1 s at alpha 0, then 1 s attack to the peak 1
            // Half a second into the one-second delay, the glow must still be fully transparent.
            Engine.RunSeconds(0.5f);
            Assert.Equal(0f, image.color.a);
            // After 1.5 s the glow is about halfway through its attack, and the wide range allows
            // for easing and frame steps.
            Engine.RunSeconds(1f);
            Assert.InRange(image.color.a, 0.2f, 0.8f);
            Assert.True(Engine.RunUntil(() => done, 120));
            Assert.Equal(1f, image.color.a);
        }

        [Fact]
        public void HSVUI_ShiftsHueOfItsImagesEveryFrameAndWrapsAround()
        {
            var go = new GameObject("hsv");
            var image = go.AddComponent<Image>();
            // The colour (1, 0.5, 0.5) has hue 0, saturation 0.5 and value 1.
            image.color = new Color(1f, 0.5f, 0.5f); // hue 0, saturation 0.5
            var hsv = go.AddComponent<HSVUI>();
            Set(hsv, "_images", new[] { image });
            Set(hsv, "_startingHueOffset", 120);

            // Two frames give the component time to apply its starting offset, because the check
            // below needs the shifted colour to be visible already.
            Engine.Run(2);
            // A 120° offset turns the red-tinted colour into the green tint (0.5, 1, 0.5), so red
            // drops to 0.5 and green rises to 1.
            Assert.Equal(0.5f, image.color.r, 3);
            Assert.Equal(1f, image.color.g, 3);

            hsv._hueOffset = 360f; // a full turn wraps back to the original hue
            Engine.Run(1);
            // An offset of 360° lands back on hue 0, so the colour returns to (1, 0.5, 0.5).
            Assert.Equal(1f, image.color.r, 3);
            Assert.Equal(0.5f, image.color.g, 3);
        }

        [Fact]
        public void SparkleUI_ShowsEachSparkleAfterItsDelayAndHidesItAfterItsAliveTime()
        {
            var sparkleUi = new GameObject("sparkles").AddComponent<SparkleUI>();
            // Each sparkle is a child image of the sparkle object, and only its spawn delay
            // differs from the other sparkle's.
            SparkleUI.Sparkle Make(string name, float delay)
            {
                var image = new GameObject(name).AddComponent<Image>();
                image.transform.SetParent(sparkleUi.transform);
                return new SparkleUI.Sparkle { transform = image.transform, image = image, spawnDelay = delay };
            }
            var first = Make("first", 0f);
            var second = Make("second", 0.5f);
            Set(sparkleUi, "_sparkles", new[] { first, second });

            sparkleUi.StartSparkle();
            Assert.True(sparkleUi.isActive);
            // After two frames the zero-delay sparkle must be visible, while the one with a 0.5 s
            // delay is still hidden.
            Engine.Run(2);
            Assert.True(first.transform.gameObject.activeSelf);
            Assert.False(second.transform.gameObject.activeSelf);
            Engine.RunSeconds(0.6f);
            Assert.True(second.transform.gameObject.activeSelf);
            // By now more than one second has passed since the first sparkle appeared.
            Engine.RunSeconds(0.5f);
            Assert.False(first.transform.gameObject.activeSelf); // alive time 1 s is over
            // isActive must turn false by itself once every sparkle has lived out its time.
            Assert.True(Engine.RunUntil(() => !sparkleUi.isActive, 60));
            Assert.False(second.transform.gameObject.activeSelf);
        }

        [Fact]
        public void EtFloatingUI_PlayShowsTextMovesAndFadesThenFiresOnDone()
        {
            var go = new GameObject("floating");
            var group = go.AddComponent<CanvasGroup>();
            ((RectTransform)go.transform).anchoredPosition = new Vector2(10f, 0f);
            var floating = go.AddComponent<EtFloatingUI>();
            Set(floating, "_destination", new Vector2(10f, 100f));
            bool done = false;
            floating.OnDone.AddListener(() => done = true);

            floating.Play("+5");
            Assert.Equal("+5", go.GetComponentInChildren<Text>().text);
            Engine.RunSeconds(0.5f);
            // The midpoint ranges for position and alpha show that the text moves and fades
            // together, not one after the other.
            Assert.InRange(((RectTransform)go.transform).anchoredPosition.y, 30f, 70f);
            Assert.InRange(group.alpha, 0.3f, 0.7f);
            Assert.True(Engine.RunUntil(() => done, 60));
            // When the animation finishes, the exact destination must be set and the group fully
            // transparent, with no frame remainder left over.
            Assert.Equal(new Vector2(10f, 100f), ((RectTransform)go.transform).anchoredPosition);
            Assert.Equal(0f, group.alpha);
        }

        [Fact]
        public void Dragable_ForwardsDragAndClickAndTracksDragging()
        {
            var dragable = new GameObject("card").AddComponent<Dragable>();
            dragable.Initialize();
            var seen = new System.Collections.Generic.List<string>();
            // Each delegate records isDragging as it stands at that moment, so the recorded
            // sequence also shows when the flag changes.
            dragable.OnDragBegin = d => seen.Add("begin " + dragable.isDragging);
            dragable.OnDragMove = d => seen.Add("move " + d.position.x);
            dragable.OnDragEnd = d => seen.Add("end " + dragable.isDragging);

            IBeginDragHandler begin = dragable; IDragHandler drag = dragable; IEndDragHandler end = dragable; IPointerClickHandler click = dragable;
            begin.OnBeginDrag(Pointer(0, 0));
            drag.OnDrag(Pointer(40, 0));
            end.OnEndDrag(Pointer(40, 0));
            click.OnPointerClick(Pointer(40, 0)); // no click delegate: nothing happens
            // "begin True" and "end False" show that the flag is set before OnDragBegin runs and
            // cleared before OnDragEnd runs.
            Assert.Equal(new[] { "begin True", "move 40", "end False" }, seen);
            Assert.False(dragable.isDragging);
        }

        [Fact]
        public void Touchable_FlagFollowsTheLastPointerEvent()
        {
            var touchable = new GameObject("plant").AddComponent<Touchable>();
            touchable.Initialize();
            int downs = 0;
            touchable.OnTouchDown = d => downs++;

            touchable.OnPointerDown(Pointer(1, 1));
            Assert.True(touchable.isTouching);
            touchable.OnPointerExit(Pointer(1, 1)); // exit clears it even while pressed
            Assert.False(touchable.isTouching);
            // Entering while the pointer is already down sets the flag again without raising
            // OnTouchDown, so downs stays at one.
            touchable.OnPointerEnter(Pointer(1, 1));
            Assert.True(touchable.isTouching);
            touchable.OnPointerUp(Pointer(1, 1));
            Assert.False(touchable.isTouching);
            Assert.Equal(1, downs);
        }

        [Fact]
        public void AdaptiveEventSystemDragThreshold_ScalesTheEventSystemThresholdWithDpi()
        {
            var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
            var go = new GameObject("threshold");
            go.SetActive(false);
            var adaptive = go.AddComponent<AdaptiveEventSystemDragThreshold>();
            Set(adaptive, "_eventSystem", eventSystem);
            // The scaling formula is dpi divided by 100, multiplied by 8, then truncated to a
            // whole number of pixels.
            go.SetActive(true); // Awake uses Screen.dpi (326): 326 / 100 × 8 = 26.08 → 26
            Assert.Equal(26, eventSystem.pixelDragThreshold);

            // With the same formula, 400 / 100 × 8 gives 32.
            adaptive.UpdatePixelDrag(400f);
            // The value is read back through EventSystem.current, so the change must reach the
            // event system that is currently in use.
            Assert.Equal(32, EventSystem.current.pixelDragThreshold);
        }

        [Fact]
        public void EtCameraExtension_ScreenToWorldPositionLandsOnTheZeroPlane()
        {
            var cam = Camera.main;
            cam.transform.position = new Vector3(2f, 3f, -10f);

            // The centre of the screen maps to the camera's own x and y, projected onto the plane
            // z = 0.
            var center = cam.ScreenToWorldPosition(new Vector2(Screen.width / 2f, Screen.height / 2f));
            Assert.Equal(new Vector3(2f, 3f, 0f), center);
            var top = cam.ScreenToWorldPosition(new Vector2(Screen.width / 2f, Screen.height));
            // The top edge of the screen sits orthographicSize above the camera's y, which is the
            // case for an orthographic camera.
            Assert.Equal(3f + cam.orthographicSize, top.y, 4);
            Assert.Equal(0f, top.z);
        }

        [Fact]
        public void EtSpriteAnimationTween_ShowsTheSpriteOfTheProgressionSlice()
        {
            var tween = new GameObject("tween").AddComponent<EtSpriteAnimationTween>();
            var sprites = Enumerable.Range(0, 4).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
            Set(tween, "_stages", sprites);
            var renderer = tween.GetComponentInChildren<SpriteRenderer>();

            // With four stages, progress 0.3 lies in the second quarter (0.25 to 0.5), so index 1
            // is shown.
            tween.UpdateAnimation(0.3f);
            Assert.Same(sprites[1], renderer.sprite);
            // Full progress must show the last sprite and must not run past the end of the array.
            tween.UpdateAnimation(1f);
            Assert.Same(sprites[3], renderer.sprite);
        }

        [Fact]
        public void EtInGameDebugConsole_LogShowsAColouredLineThatFadesAndGoes()
        {
            var console = new GameObject("console").AddComponent<EtInGameDebugConsole>();
            // Logged lines are added as children of the "_console" transform.
            var lines = console.transform.Find("_console");

            // Log is static, yet it writes into this console instance.
            EtInGameDebugConsole.Log("hello", Color.red);
            Assert.Equal(1, lines.childCount);
            var line = lines.GetChild(0).GetComponent<Text>();
            Assert.Equal("hello", line.text);
            Assert.Equal(Color.red, line.color);
            // The "_textModel" template stays hidden, and each logged line is a visible copy of
            // it.
            Assert.False(console.transform.Find("_textModel").gameObject.activeSelf);

            Engine.RunSeconds(1.5f); // 1 s shown, then fading over 1 s
            Assert.InRange(line.color.a, 0.3f, 0.7f);
            // Unity's overloaded == treats a destroyed component as null, so this waits until the
            // line has been destroyed.
            Assert.True(Engine.RunUntil(() => line == null, 60));
            Assert.Equal(0, lines.childCount);
        }

        [Fact]
        public void QuantityViews_ShowAmountsWithALeadingStar()
        {
            var evolution = new GameObject("evolution").AddComponent<QuantityEvolutionView>();
            var traded = new GameObject("traded").AddComponent<TradedQuantityView>();

            evolution.SetData(3, 12);
            traded.SetData(7);
            // The two labels come back in hierarchy order: the first amount, then the second.
            Assert.Equal(new[] { "*3", "*12" }, evolution.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
            Assert.Equal("*7", traded.GetComponentInChildren<TextMeshProUGUI>().text);
        }

        [Fact]
        public void PlantLevelOverallRewardDialog_ShowFillsLabelsAndItsCloseButtonClosesIt()
        {
            var dialog = new GameObject("reward").AddComponent<PlantLevelOverallRewardDialog>();
            // The dialog hides itself as soon as it is added, before Show is called.
            Assert.False(dialog.gameObject.activeSelf); // starts hidden
            DialogBase closed = null;
            dialog.onClosed += d => closed = d;

            dialog.Show(5, 12.9f);
            Assert.True(dialog.gameObject.activeSelf);
            var labels = dialog.GetComponentsInChildren<Text>();
            Assert.Equal("YOU REACHED\nLEVEL 5\nWITH ALL THE PLANTS", labels[0].text);
            // Showing 12.9 as "12" means the fraction is dropped, not rounded up to 13.
            Assert.Equal("12", labels[1].text);

            dialog.GetComponentInChildren<Button>().onClick.Invoke();
            // The close button reports this same dialog instance to onClosed.
            Assert.Same(dialog, closed);
        }
    }
}
