using UnityEngine;

namespace Host
{
	/// <summary>
	/// The end of a round in Main: the high-score keeper (with the platform leaderboards beside it),
	/// the product unlock, the signature pad and the results receipt; each screen with its menu root
	/// under the UI root, its buttons, texts and signals.
	/// </summary>
	public static partial class MainScene
	{
		/// <summary>The receipt's paper width; its rows, header and footer share it.</summary>
		const float RECEIPT_W = 560f;
		/// <summary>One row of the high-score table on the receipt.</summary>
		const float SCORE_ROW_H = 50f;
		/// <summary>Ranks 0..20 have names ({RANK_n}); one nametag colour each.</summary>
		const int RANK_COUNT = 21;

		static partial void BuildRoundEnd(MainContext ctx)
		{
			GameObject scores = SceneKit.Child(ctx.Main.transform, "HighScores");
			ctx.HighScores = scores.AddComponent<HighScoreManager>();
			LeaderboardManager leaderboards = scores.AddComponent<LeaderboardManager>();
			leaderboards.LeaderboardIds = new string[] { "Leaderboard_Easy", "Leaderboard_Normal", "Leaderboard_Hard" };

			BuildSign(ctx);
			BuildProductUnlock(ctx);
			BuildResults(ctx);
		}

		/// <summary>A blank texture of a few pixels, all of one colour.</summary>
		static Texture2D BlankTexture(int size, Color color)
		{
			Texture2D tex = new Texture2D(size, size, TextureFormat.ARGB32, false);
			Color[] pixels = new Color[size * size];
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = color;
			tex.SetPixels(pixels);
			tex.Apply();
			return tex;
		}

		// ---------------------------------------------------------------- Sign

		static void BuildSign(MainContext ctx)
		{
			GameObject screen = ScreenObject(ctx, "Sign");
			GameObject root = MenuRoot(ctx, "SignMenuRoot", false);
			FlowSignState flow = screen.AddComponent<FlowSignState>();
			flow.SignMenuRootRef = root;
			flow.ContinueSignal = SceneKit.Signal(screen, ctx.States["Results"]);
			flow.DefaultSignatureTex = BlankTexture(4, new Color(1f, 1f, 1f, 0f));

			SceneKit.Text(root.transform, "SignTitle", "New high score! Sign here:", 600f, 80f, new Vector3(0f, 360f, 0f));
			// The nametag's sprite follows the player's level (NameTag, NameTag-8, ...), tinted by level.
			UIImageRect nametag = SceneKit.Image(root.transform, "NameTag", 400f, 120f, new Vector3(0f, 230f, 0f));
			nametag.AtlasRectName = "NameTag";
			flow.NametagRef = nametag;
			flow.PlayerRankTextRef = SceneKit.Text(nametag.transform, "Rank", string.Empty, 380f, 60f, Vector3.zero);
			flow.PlayerLevelColors = new Color[RANK_COUNT];
			for (int i = 0; i < RANK_COUNT; i++)
				flow.PlayerLevelColors[i] = Color.Lerp(Color.white, new Color(1f, 0.8f, 0.2f, 1f), (float)i / (RANK_COUNT - 1));

			// The pad draws from its upper-left corner: a touch's local x right, y down.
			UIImageRect padImage = SceneKit.UpperLeftRect<UIImageRect>(root.transform, "Pad", RECEIPT_W, 240f, new Vector3(-RECEIPT_W * 0.5f, 140f, 0f));
			UIScribblePad pad = padImage.gameObject.AddComponent<UIScribblePad>();
			pad.Target = screen;
			pad.UI_Camera = ctx.UICamera;
			pad.TextureScale = 1f;
			pad.PenThickness = 6f;
			pad.PenColor = Color.black;
			pad.ClearColor = Color.clear;
			pad.PenFalloffCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
			flow.PadRef = pad;

			SceneKit.Button(root.transform, "Clear", GameButton.ButtonFunction.SignClear, screen, 240f, 80f, new Vector3(-140f, -220f, 0f), "Clear");
			SceneKit.Button(root.transform, "OK", GameButton.ButtonFunction.SignOK, screen, 240f, 80f, new Vector3(140f, -220f, 0f), "OK");
		}

		// ---------------------------------------------------------------- ProductUnlock

		static void BuildProductUnlock(MainContext ctx)
		{
			GameObject screen = ScreenObject(ctx, "ProductUnlock");
			GameObject root = MenuRoot(ctx, "UnlockMenuRoot", false);
			// Plays "Present" and "Dismiss".
			root.AddComponent<Animator>();
			FlowProductUnlockState flow = screen.AddComponent<FlowProductUnlockState>();
			flow.UnlockMenuRootRef = root;
			flow.CatalogState = ctx.States["Catalog"];
			flow.DismissSignal = SceneKit.Signal(screen, ctx.States["Sign"]);
			flow.CatalogSignal = SceneKit.Signal(screen, ctx.States["Catalog"]);

			// The starburst turns behind the product that ProductView shows in the middle.
			flow.StarburstRef = SceneKit.Image(root.transform, "Starburst", 500f, 500f, new Vector3(0f, 80f, 10f)).transform;
			SceneKit.Text(root.transform, "UnlockTitle", "New product!", 600f, 80f, new Vector3(0f, 380f, 0f));
			flow.DescriptionRef = SceneKit.Text(root.transform, "UnlockDescription", string.Empty, 600f, 80f, new Vector3(0f, -220f, 0f));
			SceneKit.Button(root.transform, "OK", GameButton.ButtonFunction.ProductUnlock_OK, screen, 240f, 80f, new Vector3(140f, -360f, 0f), "OK");
			SceneKit.Button(root.transform, "CatalogButton", GameButton.ButtonFunction.Catalog, screen, 240f, 80f, new Vector3(-140f, -360f, 0f), "Catalog");
		}

		// ---------------------------------------------------------------- Results

		static void BuildResults(MainContext ctx)
		{
			GameObject screen = ScreenObject(ctx, "Results");
			GameObject root = MenuRoot(ctx, "ResultsMenuRoot", false);
			FlowResultsState flow = screen.AddComponent<FlowResultsState>();
			flow.ResultsMenuRootRef = root;
			flow.BackToMenuSignal = SceneKit.Signal(screen, ctx.States["MainMenu"]);
			flow.ReplaySignal = SceneKit.Signal(screen, ctx.States["InGame"]);
			flow.GoToScoresSignal = SceneKit.Signal(screen, ctx.States["Scores"]);
			flow.BurstlyAdSignal = SceneKit.Signal(screen, ctx.States["BurstlyAd"]);
			flow.m_BurstlyAdState = ctx.States["BurstlyAd"];
			flow.ScoreColorHilight = new Color(0.9f, 0.1f, 0.1f, 1f);
			flow.ScoreColorNormal = Color.black;
			flow.DefaultSignTexture = BlankTexture(4, new Color(1f, 1f, 1f, 0f));

			// The receipt scrolls up and down; its rows are laid out from their upper-left corners.
			UIRect scrollRect = SceneKit.UpperLeftRect<UIRect>(root.transform, "Receipt", RECEIPT_W, 640f, new Vector3(-RECEIPT_W * 0.5f, 420f, 0f));
			UIScrollView scroll = scrollRect.gameObject.AddComponent<UIScrollView>();
			scroll.AllowedMovement = (int)UIScrollView.MovementDirection.UpDown;
			scroll.Target = screen;
			// Offered a touch before the buttons on the receipt: it only takes the finger once it drags.
			scroll.Priority = 40;
			flow.ReceiptScrollRoot = scroll;

			// Header: the store's heading, the cashier's note, the total (with Share beside it).
			UIRect header = SceneKit.UpperLeftRect<UIRect>(scroll.transform, "ReceiptHeader", RECEIPT_W, 260f, new Vector3(0f, 10f, 0.1f));
			flow.HeaderRef = header;
			flow.ReceiptHeaderRef = SceneKit.Text(header.transform, "ReceiptHeading", "SUPERMARKET CHECKOUT", RECEIPT_W, 50f, new Vector3(RECEIPT_W * 0.5f, -35f, 0f));
			flow.CashierNoteRef = SceneKit.Text(header.transform, "CashierNote", string.Empty, RECEIPT_W, 80f, new Vector3(RECEIPT_W * 0.5f, -100f, 0f));
			UIRect container = SceneKit.Rect<UIRect>(header.transform, "ScoreContainer", RECEIPT_W, 80f, new Vector3(RECEIPT_W * 0.5f, -190f, 0f));
			flow.ScoreContainerRef = container;
			flow.HeaderScoreRef = SceneKit.Text(container.transform, "TotalLabel", "TOTAL", 140f, 80f, new Vector3(-200f, 0f, 0f));
			flow.MainScoreRef = SceneKit.Text(container.transform, "TotalScore", string.Empty, 200f, 80f, new Vector3(-30f, 0f, 0f));
			// Without Share (players under 13) the score rects widen to the container.
			flow.ScoreRefs = new UIRect[] { flow.MainScoreRef };
			flow.ShareButtonRef = SceneKit.Button(container.transform, "Share", GameButton.ButtonFunction.Share, screen, 160f, 70f, new Vector3(180f, 0f, 0f), "Share");

			// One high-score row: place, signature and score; the first row is this one, the others are copies.
			UIRect row = SceneKit.UpperLeftRect<UIRect>(scroll.transform, "ScoreItem", RECEIPT_W, SCORE_ROW_H, new Vector3(0f, -250f, 0f));
			ScoreItemUI item = row.gameObject.AddComponent<ScoreItemUI>();
			item.PlaceRef = SceneKit.Text(row.transform, "Place", string.Empty, 60f, SCORE_ROW_H, new Vector3(40f, -SCORE_ROW_H * 0.5f, 0f));
			item.SignImageRef = SceneKit.Image(row.transform, "Signature", 240f, SCORE_ROW_H, new Vector3(220f, -SCORE_ROW_H * 0.5f, 0f));
			item.ScoreRef = SceneKit.Text(row.transform, "PlaceScore", string.Empty, 160f, SCORE_ROW_H, new Vector3(460f, -SCORE_ROW_H * 0.5f, 0f));
			flow.ScoreItemRootRef = row.gameObject;

			// Footer, placed under the last row: the total again and the thanks.
			UIRect extraFooter = SceneKit.UpperLeftRect<UIRect>(scroll.transform, "ReceiptFooter", RECEIPT_W, 160f, new Vector3(0f, -750f, 0f));
			flow.ExtraFooterRef = extraFooter;
			flow.FooterScoreRef = SceneKit.Text(extraFooter.transform, "FooterTotal", string.Empty, RECEIPT_W, 50f, new Vector3(RECEIPT_W * 0.5f, -40f, 0f));
			SceneKit.Text(extraFooter.transform, "FooterThanks", "PLEASE COME AGAIN", RECEIPT_W, 50f, new Vector3(RECEIPT_W * 0.5f, -100f, 0f));

			// A line of the bought items, as the receipt's rows are drawn; kept aside.
			GameObject line = SceneKit.UpperLeftRect<UIRect>(root.transform, "ReceiptItem", RECEIPT_W, 40f, Vector3.zero).gameObject;
			line.SetActive(false);
			ReceiptItemUI lineUI = line.AddComponent<ReceiptItemUI>();
			lineUI.NameRef = SceneKit.Text(line.transform, "ItemName", string.Empty, 260f, 40f, new Vector3(130f, -20f, 0f));
			lineUI.CountRef = SceneKit.Text(line.transform, "ItemCount", string.Empty, 60f, 40f, new Vector3(290f, -20f, 0f));
			lineUI.IndividualPriceRef = SceneKit.Text(line.transform, "ItemPrice", string.Empty, 100f, 40f, new Vector3(380f, -20f, 0f));
			lineUI.TotalPriceRef = SceneKit.Text(line.transform, "ItemTotal", string.Empty, 100f, 40f, new Vector3(500f, -20f, 0f));
			flow.ReceiptItemRootRef = line;

			// Hidden once the player scrolls the receipt.
			flow.ScrollArrow = SceneKit.Image(root.transform, "ScrollArrow", 60f, 60f, new Vector3(250f, -250f, 0f)).gameObject;

			// The fixed footer with the buttons under the receipt.
			UIRect footer = SceneKit.Rect<UIRect>(root.transform, "ResultsFooter", 640f, 200f, new Vector3(0f, -370f, 0f));
			flow.FooterRef = footer;
			SceneKit.Button(footer.transform, "Replay", GameButton.ButtonFunction.Replay, screen, 280f, 80f, new Vector3(-150f, 45f, 0f), "Replay");
			SceneKit.Button(footer.transform, "Menu", GameButton.ButtonFunction.Exit, screen, 280f, 80f, new Vector3(150f, 45f, 0f), "Menu");
			SceneKit.Button(footer.transform, "ScoresButton", GameButton.ButtonFunction.Scores, screen, 280f, 80f, new Vector3(-150f, -50f, 0f), "Scores");
			SceneKit.Button(footer.transform, "Leaderboard", GameButton.ButtonFunction.PlatformLeaderboard, screen, 280f, 80f, new Vector3(150f, -50f, 0f), "Leaderboards");
			flow.FooterVisualItems = new GameObject[] { SceneKit.Image(footer.transform, "FooterEdge", 640f, 10f, new Vector3(0f, 95f, 0f)).gameObject };
		}
	}
}
