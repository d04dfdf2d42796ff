/*
 * Builds the in-game HUD again each frame as a flat list of positioned items: the score, the high
 * score, a row of life stars and a timed "extend" popup. The constructor sets up a virtual
 * coordinate space. Initialize creates every item once and records which type and animation pairs
 * they use. Update clears GUIItems and adds back the visible items in draw order. Items are only
 * moved after creation, never recreated, so Initialize must run before Update.
 */
using System.Collections.Generic;
using System.Linq;
using Miko2.Core.Texture;
using Miko2.Util;

namespace Miko2.Game
{
	public class GUIState
	{
		/// <summary>
		/// One drawable HUD element; the constructor sets position zero, no rotation, unit scaling
		/// and a Blend of -1, which Update replaces only for the extend item.
		/// </summary>
		public class GUIItem
		{
			public ushort TypeID { get; set; }
			public byte AnimationID { get; set; }
			public PointF Position { get; set; }
			public float Rotation { get; set; }
			public SizeF Scaling { get; set; }
			public int Blend { get; set; }

			public GUIItem(ushort typeID, byte animationID)
			{
				TypeID = typeID;
				AnimationID = animationID;
				Position = new PointF(0f, 0f);
				Rotation = 0f;
				Scaling = new SizeF(1f, 1f);
				Blend = -1;
			}
		}

		public List<GUIItem> GUIItems { get; private set; }
		public Dictionary<ushort, HashSet<byte>> RequiredAnimations { get; private set; }

		public GUIItem scoreLabel;
		public GUIItem hiScoreLabel;
		public GUIItem playerLabel;
		/// <summary>
		/// Indexed [digit, position], so each digit position owns one item per digit and a single
		/// item is never placed twice in the same frame.
		/// </summary>
		public GUIItem[,] scoreLabelNumbers;
		public GUIItem[,] hiScoreLabelNumbers;
		public GUIItem[] playerLabelStars;
		public GUIItem extend;
		public GUIItem explosion;

		private float virtualWidth, virtualHeight, virtualHalfWidth;
		private float starSeparation;
		private float baseScoreX, baseScoreY, baseHiScoreY;
		private float baseScoreNumberX;
		private float basePlayerX, basePlayerY;
		private float basePlayerStarsX;
		/// <summary>
		/// Alpha envelope for the extend popup, built from seven control points; Update reads it
		/// back with the popup's progress from 0 to 1.
		/// </summary>
		private static List<PointF> extendAlphaCurve = CurveMath.GetCubicCurve(new PointF[] {
			new PointF(-1f, 0.01f),
			new PointF(-0.84f, 0.05f),
			new PointF(-0.96f, 1.03f),
			new PointF(-0.75f, 0.99f),
			new PointF(0.08f, 0.85f),
			new PointF(0.65f, 0.06f),
			new PointF(1f, 0.01f)
		}.ToList<PointF>(), 20);
		private const float extendDuration = 2f;
		private float extendTime = 0f;
		private bool showExtend = false;

		public GUIState(float realWidth, float realHeight)
		{
			// Height is fixed at 720 virtual units and width follows the window's aspect ratio: a
			// 1920x1080 window gives width 1280 and half width 640, so baseScoreX is 312,
			// baseScoreNumberX 610 and basePlayerX -550, measured from the horizontal center.
			virtualHeight = 720.0f;
			virtualWidth = realWidth * (virtualHeight / realHeight);
			virtualHalfWidth = virtualWidth / 2f;

			starSeparation = 35f;
			baseScoreX = virtualHalfWidth - 328f;
			baseScoreY = 330f;
			baseHiScoreY = 290f;
			baseScoreNumberX = virtualHalfWidth - 30f;
			basePlayerX = -virtualHalfWidth + 90f;
			basePlayerY = 330f;
			basePlayerStarsX = -virtualHalfWidth + 190f;

			GUIItems = new List<GUIItem>();
			RequiredAnimations = new Dictionary<ushort, HashSet<byte>>();
			showExtend = false;
		}

		/// <summary>
		/// Pairs the object's type with its "idle" animation and records the pair in
		/// RequiredAnimations; the HashSet stores repeats once, so the 200 number items add only
		/// ten type entries.
		/// </summary>
		private GUIItem CreateGUIItem(string objectName)
		{
			ushort typeID = TextureInfo.GetObjectID(objectName);
			byte animationID = TextureInfo.GetAnimationID("idle");
			GUIItem gItem = new GUIItem(typeID, animationID);
			if (!RequiredAnimations.ContainsKey(typeID))
			{
				RequiredAnimations.Add(typeID, new HashSet<byte>());
			}
			RequiredAnimations[typeID].Add(animationID);
			return gItem;
		}

		public void Initialize()
		{
			// Only the animation registry is reset here; GUIItems is cleared by Update.
			RequiredAnimations.Clear();

			// Labels
			scoreLabel = CreateGUIItem("gui_label_score");
			hiScoreLabel = CreateGUIItem("gui_label_hiscore");
			playerLabel = CreateGUIItem("gui_label_player");
			extend = CreateGUIItem("gui_extend");
			extend.Scaling = new SizeF(1.4f, 1.4f);
			explosion = CreateGUIItem("player_explosion");
			scoreLabelNumbers = new GUIItem[10, 10];
			hiScoreLabelNumbers = new GUIItem[10, 10];
			playerLabelStars = new GUIItem[10];
			for (int i = 0; i < 10; i++)
			{
				string objectName = "gui_label_number_" + i;
				for (int j = 0; j < 10; j++)
				{
					scoreLabelNumbers[i, j] = CreateGUIItem(objectName);
					hiScoreLabelNumbers[i, j] = CreateGUIItem(objectName);
					scoreLabelNumbers[i, j].Scaling = new SizeF(1.12f, 1.12f);
					hiScoreLabelNumbers[i, j].Scaling = new SizeF(1.12f, 1.12f);
				}
			}
			for (int i = 0; i < 10; i++)
			{
				playerLabelStars[i] = CreateGUIItem("gui_label_star");
			}
		}

		/// <summary>
		/// Draws digits right to left starting at x, taking the lowest digit each step and moving
		/// 23 units left; every one of the digitCount positions is drawn, so 305 with 9 digits
		/// shows 000000305, with the 5 at x and the 3 at x-46, and any digits above the ninth are
		/// dropped.
		/// </summary>
		private void DrawNumber(long number, float x, float y, GUIItem[,] labels, int digitCount)
		{
			int digitSeparation = 23;
			for (int i = 0; i < digitCount; i++)
			{
				int digit = (int)(number % 10);
				GUIItem g = labels[digit, i];
				g.Position = new PointF(x, y);
				GUIItems.Add(g);
				x -= digitSeparation;
				number /= 10;
			}
		}

		private void DrawStars(int count, float x, float y, GUIItem[] labels, int maxStars)
		{
			for (int i = 0; i < count; i++)
			{
				GUIItem g = labels[i];
				g.Position = new PointF(x, y);
				GUIItems.Add(g);
				x += starSeparation;
			}
		}

		/// <summary>
		/// Restarts the popup from the beginning even if one is already showing.
		/// </summary>
		public void DoExtend()
		{
			showExtend = true;
			extendTime = 0f;
		}

		public void Update(float elapsedTime, int score, int hiScore, int lives, bool practiceMode)
		{
			GUIItems.Clear();

			if (showExtend)
			{
				extendTime += elapsedTime;
				// Once more than two seconds have passed, the popup is hidden and not added this
				// frame.
				if (extendTime > extendDuration)
				{
					showExtend = false;
					extendTime = 0f;
				}
				else
				{
					// Progress runs from 0 to 1 over the two seconds; the vertical position moves
					// from 40 to -160 over the same time, and the alpha is packed with white into
					// Blend.
					float alpha = CurveMath.InterpolateCurve(extendAlphaCurve, extendTime / extendDuration).Y;
					extend.Position = new PointF(0f, UtilMath.Lerp(0f, extendDuration, 40f, -160f, extendTime));
					extend.Blend = UtilMath.GetColor(alpha, 1f, 1f, 1f);
					GUIItems.Add(extend);
				}
			}

			// Score label
			scoreLabel.Position = new PointF(baseScoreX, baseScoreY);
			GUIItems.Add(scoreLabel);
			DrawNumber(score, baseScoreNumberX, baseScoreY, scoreLabelNumbers, 9);

			// Practice mode leaves out the whole high score row.
			if (!practiceMode)
			{
				// HiScore label
				hiScoreLabel.Position = new PointF(baseScoreX, baseHiScoreY);
				GUIItems.Add(hiScoreLabel);
				DrawNumber(hiScore, baseScoreNumberX, baseHiScoreY, hiScoreLabelNumbers, 9);
			}

			// Player lives
			playerLabel.Position = new PointF(basePlayerX, basePlayerY);
			GUIItems.Add(playerLabel);
			DrawStars(lives, basePlayerStarsX, basePlayerY, playerLabelStars, 10);
		}
	}
}
