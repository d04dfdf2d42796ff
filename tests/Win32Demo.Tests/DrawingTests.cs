/*
 * Unit tests of drawing helpers that need no window: text laid out through a font mapping into a
 * draw list and sorted by layer then texture, curve sampling, the HUD's digits and practice mode,
 * and named performance measurements.
 */
using System;
using System.Collections.Generic;
using Miko2.Core.Font;
using Miko2.Core.Texture;
using Miko2.Game;
using Miko2.Util;
using Xunit;

namespace Win32Demo.Tests
{
    public class DrawingTests
    {
        [Fact]
        public void FontMappingFeedsTextIntoTheDrawListWhichSortsByLayerThenTexture()
        {
            var font = new FontMapping("256 256\n65 0 0 16 24\n66 16 0 10 24\n");
            var list = new DrawList();

            // 'A' then 'B' two apart, a new line 30 lower, and an unmapped '?' skipped.
            list.AddText("AB\nA?", 6f, font, 3, 0f, 0f, 30f, 2f, -1);
            list.AddSprite(2f, new AnimationEntry(9, FrameEntry.FromRect(0, 0, 8, 8, 8, 8)), new PointF(5, 6), 0f, new SizeF(2, 2), UtilMath.GetColor256(128, 255, 0, 0));
            list.AddSprite(6f, new AnimationEntry(1, FrameEntry.FromRect(0, 0, 8, 8, 8, 8)), new PointF(0, 0), 0f, new SizeF(1, 1), -1);

            Assert.Equal(5, list.DrawEntries.Count);
            var a = list.DrawEntries[0];
            // 8 and 12 are half of A's 16 by 24 cell, so the first glyph's centre sits at the
            // origin plus half its size.
            Assert.Equal(new[] { 8f, 12f }, new[] { a.Vertices[4], a.Vertices[5] });
            // B's centre: A's 16, the gap of 2 and half of B's 10 give 16 + 2 + 5 = 23.
            Assert.Equal(23f, list.DrawEntries[1].Vertices[4]);
            // The second A is a line down: its centre 12 minus the line height of 30 gives -18.
            Assert.Equal(-18f, list.DrawEntries[2].Vertices[5]);

            // Before sorting the three glyphs come first, in the order added; afterwards the
            // layer-2 sprite leads, and within layer 6 texture 1 comes before the text's texture
            // 3.
            list.Sort();
            var sprite = list.DrawEntries[0];
            Assert.Equal(9, sprite.TextureID);
            Assert.Equal(16f, sprite.Vertices[7]);
            Assert.Equal(1f, sprite.Vertices[9]);
            // The colour's 255 and 128 components come back as 1 and 128/255.
            Assert.Equal(128 / 255f, sprite.Vertices[12]);
            Assert.Equal(1, list.DrawEntries[1].TextureID);
            DrawList.FreeDrawEntries();
        }

        [Fact]
        public void FontMappingRejectsAMalformedLine()
        {
            // The glyph line has four numbers instead of five; Assert.Throws passes only for an
            // exception of exactly type Exception, not a subclass.
            Assert.Throws<Exception>(() => new FontMapping("256 256\n65 0 0 16\n"));
        }

        [Fact]
        public void CurvesPassThroughEndPointsAndInterpolate()
        {
            var cubic = CurveMath.GetCubicCurve(new List<PointF> { new PointF(0, 0), new PointF(1, 2), new PointF(2, 2), new PointF(3, 0), new PointF(4, 1), new PointF(5, 1), new PointF(6, 3) }, 10);
            Assert.Equal(21, cubic.Count);
            Assert.Equal(6f, cubic[20].X, 4);
            Assert.Equal(3f, cubic[20].Y, 4);

            var line = CurveMath.GetCurve2D(new List<PointF> { new PointF(0, 0), new PointF(10, 20) }, 1, 2);
            Assert.Equal(5f, line[1].X, 4);
            var quarter = CurveMath.InterpolateCurve(line, 0.25f);
            Assert.Equal(2.5f, quarter.X, 4);
            Assert.Equal(5f, quarter.Y, 4);
            // A position of 3, past the end, stays at the end point's Y of 20 instead of going on
            // to 60.
            Assert.Equal(20f, CurveMath.InterpolateCurve(line, 3f).Y, 4);
        }

        [Fact]
        public void HudDrawsDigitsRightToLeftAndHidesTheHiScoreInPractice()
        {
            var gui = new GUIState(1280, 720);
            gui.Initialize();

            gui.Update(0f, 120, 5000, 3, false);
            // Score label and nine digits, hi-score label and nine digits, player label, three stars.
            Assert.Equal(24, gui.GUIItems.Count);
            // The score 120 is laid out from its last digit: 0, 2, 1, each 23 to the left of the
            // one before.
            Assert.Equal(TextureInfo.GetObjectID("gui_label_number_0"), gui.GUIItems[1].TypeID);
            Assert.Equal(TextureInfo.GetObjectID("gui_label_number_2"), gui.GUIItems[2].TypeID);
            Assert.Equal(TextureInfo.GetObjectID("gui_label_number_1"), gui.GUIItems[3].TypeID);
            Assert.Equal(gui.GUIItems[1].Position.X - 23f, gui.GUIItems[2].Position.X);
            Assert.Contains(TextureInfo.GetObjectID("gui_label_star"), gui.RequiredAnimations.Keys);

            gui.Update(0f, 120, 5000, 3, true);
            // Practice drops the hi-score label and its nine digits: 24 - 10 = 14.
            Assert.Equal(14, gui.GUIItems.Count);

            gui.DoExtend();
            gui.Update(0.5f, 120, 5000, 3, true);
            Assert.Same(gui.extend, gui.GUIItems[0]);
            gui.Update(2f, 120, 5000, 3, true);
            Assert.DoesNotContain(gui.extend, gui.GUIItems);
        }

        [Fact]
        public void PerformanceMonitorMeasuresNamesAndRejectsEndingOneNeverStarted()
        {
            Miko2.Core.Performance.PerformanceMonitor.StartMeasurement("test");
            Miko2.Core.Performance.PerformanceMonitor.EndMeasurement("test");
            // Ending a name never started is expected to throw, not to be ignored.
            Assert.Throws<KeyNotFoundException>(() => Miko2.Core.Performance.PerformanceMonitor.EndMeasurement("never started"));
        }
    }
}
