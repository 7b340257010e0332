using System;
using System.Linq;
using System.Reflection;
using ElriNix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>Widgets: rolling numbers, animated toggles, the tutorial finger and the dimmer.</summary>
    public class UiLibraryTests : GameTestBase
    {


        static string Digits(RollNumbersUI roll)
        {
            return string.Concat(new[] { "_fourthDigitText", "_thirdDigitText", "_secondDigitText", "_firstDigitText" }.Select(n => F<TextMeshProUGUI>(roll, n).text));
        }

        // Numbers roll from start to target over the roll time, the tens digit pops as it turns over, the exact target shows, OnDone once.
        [Fact]
        public void RollNumbersCountsToTheTargetPoppingTurnedDigitsThenSignalsDone()
        {
            var roll = new GameObject("roll").AddComponent<RollNumbersUI>();
            Set(roll, "_rollRate", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            var pops = new int[3];
            var grows = new[] { "_secondDigitGrow", "_thirdDigitGrow", "_fourthDigitGrow" }.Select(n => F<GrowUI>(roll, n)).ToArray();
            for (int i = 0; i < 3; i++) { int k = i; Set(grows[i], "_duration", 0.01f); grows[i].OnDone.AddListener(() => pops[k]++); }
            int done = 0;
            roll.OnDone.AddListener(() => done++);

            roll.RollNumbers(38f, 41f);
            Assert.Equal("38", Digits(roll));
            Assert.True(Engine.RunUntil(() => done == 1, 60));
            Assert.Equal("41", Digits(roll));
            Engine.Run(3);
            Assert.Equal(1, done);
            Assert.Equal(new[] { 1, 0, 0 }, pops);

            roll.SetText("123456"); // only the last four digits show
            Assert.Equal("3456", Digits(roll));
        }

        // A toggle keeps its pressed look after a press-and-click until untoggled; a hover between press and click cancels the toggle.
        [Fact]
        public void AnimatedToggleKeepsThePressedLookOnceClicked()
        {
            var go = new GameObject("toggle");
            go.SetActive(false);
            var toggle = go.AddComponent<AnimatedToggleUI>();
            Sprite normal = Sprite.Create(null, default(Rect), Vector2.zero), pressed = Sprite.Create(null, default(Rect), Vector2.zero);
            Set(toggle, "_defaultSprite", normal);
            Set(toggle, "_pressedSprite", pressed);
            go.SetActive(true);
            Engine.Run(1);
            var image = F<Image>(toggle, "_image");
            var button = F<Button>(toggle, "_button");

            toggle.SetPressed();
            button.onClick.Invoke();
            toggle.SetDefault(); // released: stays pressed while toggled
            Assert.Same(pressed, image.sprite);

            toggle.Untoggle();
            Assert.Same(normal, image.sprite);

            toggle.SetPressed();
            toggle.SetHovered(); // no hover sprite: default shown, press cancelled
            button.onClick.Invoke();
            toggle.SetDefault();
            Assert.Same(normal, image.sprite);
        }

        // The tutorial finger sits under its target at the given spot, flipped, a layer up, playing its state.
        [Fact]
        public void FloatingFingerAttachesFlipsRaisesItsLayerAndPlaysItsState()
        {
            var target = new GameObject("button");
            var finger = new GameObject("finger").AddComponent<FloatingFinger>();
            var animator = new GameObject("hand").AddComponent<Animator>();
            animator.transform.SetParent(finger.transform, false);
            Engine.Run(1);

            finger.CreateFloatingFinger(target.transform, new Vector3(5f, 6f, 0f), FloatingFingerState.Swipe, true, false);
            Engine.Run(1);
            Assert.Same(target.transform, finger.transform.parent);
            Assert.Equal(new Vector3(5f, 6f, 0f), finger.transform.localPosition);
            Assert.Equal(new Vector3(-1f, 1f, 1f), finger.transform.localScale);
            Assert.Equal(1, finger.gameObject.layer);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Swipe"));

            finger.CreateFloatingFinger(target.transform, Vector3.zero, FloatingFingerState.Indicate, true, true);
            Engine.Run(1);
            Assert.Equal(new Vector3(1f, -1f, 1f), finger.transform.localScale);
            Assert.Equal(2, finger.gameObject.layer);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Indicate"));
        }

        // The dimmer lifts an object above itself leaving a stand-in in its place; removeDim puts it back and goes.
        [Fact]
        public void DimScreenRaisesAnObjectWithAStandInAndRemoveDimRestoresIt()
        {
            var row = new GameObject("row");
            new GameObject("a").transform.SetParent(row.transform, false);
            var target = new GameObject("target");
            target.transform.SetParent(row.transform, false);
            new GameObject("c").transform.SetParent(row.transform, false);
            var dim = new GameObject("dim").AddComponent<DimScreen>();
            PlotPointDialog.dimScreen = dim.gameObject;

            dim.createDuplicateAndSetDim(target);
            Engine.Run(3);
            Assert.Same(dim.transform, target.transform.parent);
            var standIn = dim.GetDuplicate(target);
            Assert.Same(row.transform, standIn.transform.parent);
            Assert.Equal(1, standIn.transform.GetSiblingIndex());

            dim.removeDim();
            Engine.Run(1);
            Assert.Same(row.transform, target.transform.parent);
            Assert.Equal(1, target.transform.GetSiblingIndex());
            Assert.Equal(3, row.transform.childCount);
            Assert.True(standIn == null);
            Assert.True(dim == null);
            Assert.Null(PlotPointDialog.dimScreen);
        }
    }
}
