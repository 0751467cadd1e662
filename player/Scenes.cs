// The host's part of the engine: the scene builders (what the scene files would hold) and the start of the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
	public static class Scenes
	{
		public const string First = "Maker3DSplash", Start = "Maker3DStart", Editor = "Maker3DEditor";

		/// <summary>host:port of the app server the game talks to.</summary>
		public static string ServerAddress;

		/// <summary>Registers the scene builders with the engine; serverAddress is host:port of the app server.</summary>
		public static void Register(string serverAddress)
		{
			ServerAddress = serverAddress;
			// Prefabs the game loads from Resources whose art isn't in the tree.
			foreach (string path in new[] { "3d_text/english", "3d_text/chinese" }) Prefab(path);
			foreach (string path in new[] { "masked_makers/masked_maker_male", "masked_makers/masked_maker_female" }) Prefab(path, typeof(Animator));
			EngineHost.RegisterScene(First, BuildFirst);
			EngineHost.RegisterScene(Start, BuildStart);
			EngineHost.RegisterScene(Editor, BuildEditor);
			// The 3D text tool's font store, loaded from an asset bundle.
			foreach (string name in new[] { "TTFTextFontStore", "TTFTextFontStoreChinese" }) EngineHost.RegisterScene(name, () => new Scene(typeof(TTFTextFontStore)).Wake());
		}

		/// <summary>Loads the first scene and runs frames until the login screen shows (or an auto-login is done).</summary>
		public static bool Launch(float timeoutSeconds = 20f)
		{
			Application.LoadLevel(First);
			return EngineHost.RunUntil(() => ReferenceManagerStart.Instance != null && LoginRegistationManagerNew.Instance != null
				&& (LoginRegistationManagerNew.Instance.loginStep1.activeInHierarchy || SocialManager.IsLoggedIn), timeoutSeconds);
		}

		static void BuildFirst()
		{
			Scene s = new Scene(typeof(ReferenceManagerSplash), typeof(LoginRegistationManagerNew), typeof(SocialManager), typeof(MakerAssets),
				typeof(PopupManager), typeof(HandleSocialEvents), typeof(UserSettings), typeof(MeshManager), typeof(MaskedMakers), typeof(TutorialManager),
				typeof(Competition), typeof(NotificationsManager));
			SocialManager sm = s.Get<SocialManager>();
			sm.protocol = "http://";
			sm.appServerAddressLive = sm.appServerAddressDebug = sm.appServerAddressFallback = ServerAddress;
			sm.webServerAddress = sm.webServerAddressFallback = "http://" + ServerAddress;
			sm.versionLabel = Child<UILabel>(sm.gameObject, "versionLabel");
			sm.versionLabel.text = "1.0.0";
			LoginRegistationManagerNew lr = s.Get<LoginRegistationManagerNew>();
			lr.startScene = Start;
			lr.editorScene = Editor;
			// The login screen is what the login camera shows: its first step holds the inputs and the button.
			ReferenceManagerSplash rs = s.Get<ReferenceManagerSplash>();
			rs.popupHighRoot = new GameObject("Popups").transform;
			rs.loginScreenCamera = Child<Camera>(rs.gameObject, "loginScreenCamera");
			rs.meshCreator = Child<Transform>(rs.gameObject, "meshCreator").gameObject; // the 2D shape drawer, shown by the shape editor
			rs.meshCreator.SetActive(false);
			EngineHost.FillSceneReferences(Child<RuntimeEditor>(rs.meshCreator, "runtimeEditor"));
			lr.loginStep1 = new GameObject("loginStep1");
			lr.loginStep1.transform.SetParent(rs.loginScreenCamera.transform, false);
			lr.loginStep1.SetActive(false);
			lr.existingUsernameInputStep1 = Child<UIInput>(lr.loginStep1, "existingUsernameInputStep1");
			lr.passwordStep1Input = Child<UIInput>(lr.loginStep1, "passwordStep1Input");
			lr.loginButtonStep1 = Child<UIButton>(lr.loginStep1, "loginButtonStep1").gameObject;
			PopupManager pm = s.Get<PopupManager>();
			foreach (string f in new[] { "popupInfoPrefab", "popupInfoLicensePrefab", "popupInfo2RowPrefab", "replaceSubmissionPopupPrefab", "popupEditMeshInfoPrefab" })
				Set(pm, f, Popup(Prefab(PopupName(f), typeof(UIPanel), typeof(SimplePopup))));
			foreach (string f in new[] { "sendSTLPrefab", "sendSTLGearsPrefab", "reportDesignPrefab", "proxyDetailsPopupPrefab", "popupSchoolDetailsPrefab", "popupFeedbackPrefab" })
				Set(pm, f, Popup(Prefab(PopupName(f), typeof(UIPanel), typeof(TextInputPopup))));
			pm.moduleSelectionPrefab = Prefab("Popups/ModuleSelection"); // its popup sits on a child
			Popup(Child<SimplePopup>(pm.moduleSelectionPrefab, "ModuleSelection").gameObject);
			UniflowGallery modules = Child<UniflowGallery>(pm.moduleSelectionPrefab.transform.GetChild(0).gameObject, "modules");
			foreach (string screen in new[] { "challengesThumbnail", "competitionThumbnail" }) Child<ModuleThumbnail>(modules.gameObject, screen).gameObject.AddComponent<BoxCollider>();
			pm.loadingIndicatorPrefab = Prefab("Popups/LoadingIndicator", typeof(UIPanel), typeof(LoadingIndicator));
			pm.uploadProgressBarPrefab = Prefab("Popups/UploadProgressBar", typeof(UIPanel), typeof(UploadProgressBar));
			pm.imageEditorPrefab = Prefab("Popups/ImageEditor", typeof(UIPanel), typeof(ImageEditor));
			s.Fill();
			lr.autoLoginCubeLoadingParent.SetActive(false);
			lr.usernameListStep1.items.Add("New User"); // the first entry; known users follow
			s.Drop<ReferenceManagerSplash>("wheelsColorPicker", "trucksColorPicker"); // the deck variant's
			rs.micInput.enabled = false; // no microphone here
			s.Drop<PopupManager>("currentMenuPopup", "currentTextPopup"); // set while a popup is open
			s.Drop<LoginRegistationManagerNew>("makersLogoTweener", "mainPanelTweener"); // the logo animation
			s.Drop<LoginRegistationManagerNew>("popupCreateStudent", "popupPasswordAsk"); // set while open
			Hide(s.Get<Competition>().zonePanel);
			// The in-app notification banner (a button, with its close button) grows in and out; each type the server sends has an icon.
			NotificationsManager nm = s.Get<NotificationsManager>();
			foreach (Component c in new Component[] { nm.inAppNotificationLabel, nm.inAppNotificationIcon, nm.inAppNotificationIconBackground, nm.inAppNotificationTexture })
				c.transform.SetParent(nm.inAppNotificationObject.transform, false);
			foreach (GameObject go in new[] { nm.inAppNotificationObject, nm.inAppNotificationIcon.gameObject }) go.AddComponent<TweenScale>();
			EventDelegate.Add(nm.inAppNotificationObject.AddComponent<UIButton>().onClick, nm.OnInAppNotificationClicked);
			EventDelegate.Add(Child<UIButton>(nm.inAppNotificationObject, "closeButton").onClick, nm.CloseNotificationButtonPressed);
			nm.notificationTypes = new[] { "competition", "liked", "liked_multiple", "comment", "comment_multiple", "featured", "mesh_uploaded", "mesh_ready", "message",
				"direct_message", "graphics_change", "tokens", "set_password", "in_school_prompt", "teacher_challenge", "prompt_to_review", "design_stl_ready" }
				.Select(t => new NotificationType { typeName = t, iconName = "icon_" + t, iconColor = Color.white }).ToArray();
			Hide(nm.inAppNotificationObject);
			foreach (Type t in new[] { typeof(CameraOrbit), typeof(UIViewport), typeof(UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration),
				typeof(UnityStandardAssets.ImageEffects.BloomOptimized), typeof(UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion) })
				rs.editorShapesCamera.gameObject.AddComponent(t);
			UserSettings us = s.Get<UserSettings>();
			us.internalCategories = new[] { "_drawn", "_imported" };
			us.internalCategoriesVoxel = new[] { "_mine", "_community" };
			us.internalCategoriesHero = new[] { "_hero" };
			us.qualityPopupList.items.AddRange(new[] { "Fastest", "Simple", "Good", "Great", "Beautiful", "Fantastic", "Perfection" });
			us.connectionIndicatorLabel.gameObject.AddComponent<TweenColor>();
			EventDelegate.Add(us.buttonMyDesigns.onClickWhenSelecting, () => us.OnShowMyDesignsClicked());
			// The question page: its popup holds the question input, the ask button and the too-short error.
			EventDelegate.Add(us.buttonQuestion.onClickWhenSelecting, us.OnShowQuestionClicked);
			us.questionPanelPopup.transform.SetParent(us.questionSettings.transform, false);
			foreach (Component c in new Component[] { us.questionInput, us.questionErrorObject.transform, Child<UIButton>(us.questionPanelPopup, "askButton") })
				c.transform.SetParent(us.questionPanelPopup.transform, false);
			EventDelegate.Add(us.questionPanelPopup.transform.Find("askButton").GetComponent<UIButton>().onClick, us.OnAskButtonPressed);
			us.questionErrorTweenScale = us.questionErrorObject.AddComponent<TweenScale>();
			Hide(us.questionSettings, us.questionErrorObject);
			us.buttonProfilePointsSliderTop.foregroundWidget = Child<UISprite>(us.buttonProfilePointsSliderTop.gameObject, "foreground");
			us.profileBarColourSprites = new[] { (UISprite)us.buttonProfilePointsSliderTop.foregroundWidget };
			us.profileBarTweenColours = new[] { us.buttonProfilePointsSliderTop.foregroundWidget.gameObject.AddComponent<TweenColor>() };
			us.profileBarTweenColours[0].enabled = false; // pulses while a level-up waits
			us.heroPictureRenderer.gameObject.AddComponent<MakeGrayscale>();
			// Points stars and token trails fly to the profile button along a path (iTween finds paths by name).
			us.starPaths = new[] { Child<iTweenPath>(us.gameObject, "starPath") };
			us.starPaths[0].pathName = "star_path";
			us.pointsStarPrefab = Prefab("Prefabs/PointsStar", typeof(ParticleSystem));
			Child<ParticleSystem>(us.pointsStarPrefab, "trail");
			us.expandedPointsStarPrefab = Prefab("Prefabs/ExpandedPointsStar", typeof(ParticleSystem));
			us.tokenParticlePrefab = Prefab("Prefabs/TokenTrail", typeof(ParticleSystem));
			us.pointsGainLabel.text = "0";
			us.pointsGainLabel.gameObject.AddComponent<TweenColor>();
			TutorialManager tm = s.Get<TutorialManager>();
			// The prompts are localisation keys (ShaperPrompts<stage>, …): each array's length is the stage where its tutorial ends.
			tm.shaperPrompts = new string[37];
			tm.blockerPrompts = new string[19];
			tm.doodlerPrompts = new string[12];
			tm.avatarPrompts = new string[16];
			tm.encouragingSlogans = new string[4];
			// A tap on the bubble goes a step on; a cancel button skips the camera steps, then quits (EventManager reads "Cancel" in its name).
			foreach (Component c in new Component[] { tm.bottomSpeechBubbleText, tm.bottomSpeechBubbleBackground, tm.bottomNextArrow.transform })
				c.transform.SetParent(tm.bottomSpeechBubbleObj.transform, false);
			tm.cancelButtonLeft.name = "CancelLeft";
			tm.cancelButtonRight.name = "CancelRight";
			tm.cancelTexts = new[] { Child<UILabel>(tm.cancelButtonLeft, "Label"), Child<UILabel>(tm.cancelButtonRight, "Label") };
			foreach (GameObject b in new[] { tm.bottomSpeechBubbleObj, tm.cancelButtonLeft, tm.cancelButtonRight })
				b.AddComponent<EventManager>().clicktype = EventManager.enuClickType.ProgressTutorial;
			s.Wake();
		}

		// The start scene also holds the editors' UI: ShapeEditor (ReferenceManagerStart.shapeEditor names it), MeshImporter and
		// ShapeCapture (DesktopInputManager reads their Instance every frame, before the editor scene is loaded).
		static void BuildStart()
		{
			Scene s = new Scene(typeof(ReferenceManagerStart), typeof(DesignManager), typeof(SelectedGalleryItem), typeof(Search),
				typeof(DesktopInputManager), typeof(MeshImporter), typeof(ShapeCapture), typeof(GetSnapShot), typeof(LevelUpStinger), typeof(ShapeExplorer), typeof(ChallengeManager), typeof(ShapeEditor),
				typeof(PopulateAssets), typeof(ShapePanelManager), typeof(VoxelPanelManager), typeof(TextPanelState),
				typeof(HelpManager), typeof(HeroEditor), typeof(CompleteStepsHandler), typeof(GenericEventHandler));
			ReferenceManagerStart rm = s.Get<ReferenceManagerStart>();
			Color[] colours = { Color.red, new Color(1f, 0.5f, 0f), Color.yellow, Color.green, Color.cyan, Color.blue, Color.magenta, Color.white };
			GameObject palette = Child<Transform>(rm.gameObject, "palette").gameObject;
			rm.paletteButtons = colours.Select((c, i) =>
			{
				PaletteColor p = Child<PaletteColor>(palette, "paletteColour" + i);
				p.gameObject.AddComponent<SetColourByThreshold>();
				p.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard")) { color = c };
				Child<UISprite>(p.gameObject, "highlight");
				return p;
			}).ToArray();
			rm.categoryButtonPrefab = Prefab("Prefabs/CategoryButton", typeof(CategoryButton));
			ShapePanelManager sp = s.Get<ShapePanelManager>();
			sp.categoryButton = Child<UIButton>(sp.gameObject, "categoryButton").gameObject; // opens the shaper drawer's categories
			EventDelegate.Add(sp.categoryButton.GetComponent<UIButton>().onClick, sp.CategoryButtonPressed);
			SelectedGalleryItem sg = s.Get<SelectedGalleryItem>();
			sg.photoPrefab = Prefab("Prefabs/PhotoSelector", typeof(PhotoSelector));
			sg.titleTextbox = Child<UIInput>(sg.gameObject, "titleTextbox").gameObject;
			// The gallery: a scroll view of 4 x 4 recycled design cards.
			DesignManager dm = s.Get<DesignManager>();
			rm.homePageCamera = Child<Camera>(rm.gameObject, "homePageCamera");
			dm.galleryRoot = Child<Transform>(rm.homePageCamera.gameObject, "galleryRoot").gameObject;
			dm.gridPanel = Child<UIScrollView>(dm.galleryRoot, "gridPanel").gameObject;
			dm.gridPanel.GetComponent<UIScrollView>().verticalScrollBar = Child<UIScrollBar>(dm.galleryRoot, "scrollBar");
			dm.wrapContent = Child<UIWrapContent>(dm.gridPanel, "wrapContent");
			dm.wrapContent.columnCount = 4;
			dm.browserItemTemplate = Prefab("Prefabs/BrowserItem", typeof(BrowserItemClick));
			dm.selectedGalleryItemRoot = sg.gameObject; // a design's card, hidden until one is opened
			for (int i = 0; i < 16; i++) NGUITools.AddChild(dm.wrapContent.gameObject, dm.browserItemTemplate).name = "design" + i;
			PopulateAssets pa = s.Get<PopulateAssets>();
			pa.shapeItemPrefab = Prefab("Prefabs/ShapeItem", typeof(OnDragShape));
			pa.loadingItemPrefab = Prefab("Prefabs/LoadingItem", typeof(LoadingDrawerItem));
			ChallengeManager cm = s.Get<ChallengeManager>();
			cm.rootObject = Child<Transform>(cm.gameObject, "rootObject").gameObject;
			cm.rootObject.SetActive(false);
			cm.challengeParentTransform = Child<UIGrid>(cm.rootObject, "challengeGrid").transform;
			cm.challengePrefab = Prefab("Prefabs/Challenge", typeof(ChallengeObject));
			ChallengeObject challenge = cm.challengePrefab.GetComponent<ChallengeObject>();
			EventDelegate.Add(challenge.galleryButton.AddComponent<UIButton>().onClick, new EventDelegate(challenge, "GalleryButtonPressed"));
			cm.challengeStarPath = Child<iTweenPath>(cm.gameObject, "challengeStarPath");
			cm.challengeStarPath.pathName = "challenge_star_path";
			ShapeExplorer se = s.Get<ShapeExplorer>();
			se.shapePackPrefabObject = Prefab("Prefabs/ShapePack", typeof(CategoryButton));
			se.shaperInternalPackDatas = Packs("_drawn", "_imported");
			se.blockerInternalPackDatas = Packs("_mine", "_community");
			se.heroInternalPackDatas = Packs("_hero");
			s.Fill();
			s.Drop<ReferenceManagerStart>("currentColor"); // set when a palette colour is picked
			s.Drop<DesignManager>("selectedGalleryItem"); // set when a design card is picked
			s.Drop<SelectedGalleryItem>("dynamicCommentObj"); // set while a comment is written
			s.Drop<ShapeEditor>("meshCreator"); // the first scene's
			s.Drop<GenericEventHandler>("visiblePanel"); // set while a panel of a group is open
			foreach (UILabel link in new[] { sg.authorLabel, sg.parentTitleLabel, sg.parentAuthorLabel }) link.gameObject.AddComponent<BoxCollider>(); // clickable
			// The editors' panels (seen by the editor's UI camera) hold their drawers (grids of shapes); the shaper's has the category button.
			foreach (GameObject panel in new[] { dm.UIPanel3D, dm.UIPanelGears, dm.UIPanelVoxel, dm.UIPanelDoodler }) panel.transform.SetParent(rm.otherUICamera.transform, false);
			foreach ((GameObject grid, GameObject panel) in new[] { (rm.shape3DInShapePanelGrid, dm.UIPanel3D), (rm.shape3DInToyDesignerGrid, dm.UIPanel3D),
				(rm.shape3DInGearsGrid, dm.UIPanelGears), (rm.shape3DInVoxelGrid, dm.UIPanelVoxel), (rm.doodlerShapeGrid, dm.UIPanelDoodler), (sp.categoryButton, dm.UIPanel3D) })
			{
				grid.transform.SetParent(panel.transform, false);
				if (grid != sp.categoryButton) grid.AddComponent<UIGrid>();
			}
			sp.categoryButtonGrid.transform.SetParent(sp.categoryRootPanel.transform, false);
			foreach (GameObject panel in new[] { sp.tableSection3D, rm.shaperCustomColorPickerPanel }) panel.AddComponent<UIPanel>();
			foreach (PanelSlider slider in new[] { rm.slidePanel3D, rm.slidePanelVoxel, rm.slidePanelDoodler }) slider.hideButton = null; // not in a group of panels
			EventDelegate.Add(sp.finishButton.AddComponent<UIButton>().onClick, dm.CompleteDesignButtonPressed);
			// The finish screen, hidden until a design is finished; its reward card is a 3D object before the popups camera (layer
			// DropDown), taken by a press on it (its name holds "reward").
			CompleteStepsHandler cs = s.Get<CompleteStepsHandler>();
			foreach (GameObject panel in new[] { cs.standardRewardPanel, cs.standardBottomPanel }) panel.transform.SetParent(cs.standardMasterPanel.transform, false);
			cs.standardMasterPanel.transform.SetParent(cs.completeMasterPanel.transform, false);
			GameObject card = cs.standardRewardObject;
			card.name = "rewardCard";
			card.layer = LayerMask.NameToLayer("DropDown");
			card.AddComponent<MeshFilter>();
			card.AddComponent<BoxCollider>();
			card.transform.SetParent(cs.standardRewardPanel.transform, false);
			Transform popups = ReferenceManagerSplash.Instance.popupsCamera.transform;
			card.transform.position = popups.position + popups.forward * 10f;
			foreach (GameObject b in new[] { cs.skipButton, cs.finishButton }) // both end the finish screen
			{
				b.transform.SetParent(cs.standardBottomPanel.transform, false);
				EventDelegate.Add(b.AddComponent<UIButton>().onClick, () => dm.EndCompleteDesignProcess());
			}
			Hide(cs.completeMasterPanel);
			// The competition zone and entry page hold their widgets (fields zone_… and entry_…); the age groups to pick from.
			foreach (FieldInfo f in typeof(ReferenceManagerStart).GetFields().Where(f => f.Name.StartsWith("zone_") || f.Name.StartsWith("entry_")))
				(f.GetValue(rm) is GameObject g ? g.transform : ((Component)f.GetValue(rm)).transform).SetParent((f.Name.StartsWith("zone_") ? rm.zonePanel : rm.entryPanel).transform, false);
			foreach (Component c in new Component[] { rm.daysLabel, rm.hoursLabel, rm.minutesLabel, rm.secondsLabel }) c.transform.SetParent(rm.zonePanel.transform, false);
			rm.currentUserSubmission.transform.SetParent(rm.zone_existingEntryPanel.transform, false);
			foreach (Component c in new Component[] { rm.tokenPanelHeaderLabel, rm.tokenPanelMessageLabel, rm.pigObjectText, rm.rewardCancelButton }) // a token award
				c.transform.SetParent(rm.tokenAwardPanel.transform, false);
			rm.entry_ageRangePopup.items.AddRange(new[] { "7-10", "11-14", "15-18" });
			// Help: the shaper panel's help button turns help mode on, where a button whose sprite flashes plays its video (by title,
			// downloaded once) in the movie panel; the dimensions button is one.
			HelpManager hm = s.Get<HelpManager>();
			hm.videos = new[] { "Colours", "Measurements", "Mirror", "Raise", "Rotate", "Scale", "Shear", "Extrude", "Snap", "BooleanSubtract", "BooleanIntersect", "Draw", "Text" }
				.Select(t => new ShortVideo { title = t, iconName = "help_" + t.ToLowerInvariant(), extension = ".mp4" }).ToArray();
			hm.flashColours = new[] { Color.white, Color.yellow };
			hm.validHelpButtons.Add(Child<UISprite>(rm.dimensionsButton.gameObject, "Icon"));
			rm.dimensionsButton.gameObject.AddComponent<EventManager>().clicktype = EventManager.enuClickType.ToggleDimensions;
			EventDelegate.Add(sp.helpButton.AddComponent<UIButton>().onClick, hm.OnHelpButtonClicked);
			foreach (Component c in new Component[] { hm.movieTexture, hm.movieTitle, hm.movieIcon, hm.replayButton.transform, Child<UIButton>(hm.movieTexturePanel, "closeButton") })
				c.transform.SetParent(hm.movieTexturePanel.transform, false);
			EventDelegate.Add(hm.movieTexturePanel.transform.Find("closeButton").GetComponent<UIButton>().onClick, hm.CloseMoviePanel);
			Hide(hm.movieTexturePanel, hm.movieCapturePanel);
			// The level-up stinger (3D, before the popups camera; its parts inside its root object) closes on a press on its exit
			// button (layer Stingers).
			LevelUpStinger ls = s.Get<LevelUpStinger>();
			foreach (Transform part in ls.transform.Cast<Transform>().Where(t => t.gameObject != ls.rootObject).ToList()) part.SetParent(ls.rootObject.transform, false);
			BoxCollider exit = Child<BoxCollider>(ls.rootObject, "exit_button");
			exit.gameObject.layer = LayerMask.NameToLayer("Stingers");
			exit.transform.position = popups.position + popups.forward * 10f;
			// The challenge screen (an NGUI root): two tabs (the completed one carries the badge of new completions), its labels and countdown; the
			// gallery of a challenge's entries shows three polaroids with buttons to go on or to see more.
			cm.gameObject.AddComponent<UIRoot>();
			Transform tabs = Child<Transform>(cm.rootObject, "tabs");
			foreach (Component c in new Component[] { cm.activeTab, cm.completedTab, cm.noActiveChallengesLabel, cm.noCompletedChallengesLabel, cm.countdownParentObject.transform, cm.loadingIndicator.transform })
				c.transform.SetParent(c is UIButtonSelectable ? tabs : cm.rootObject.transform, false);
			foreach (UIButtonSelectable tab in new[] { cm.activeTab, cm.completedTab })
			{
				tab.selectableButtonRoot = tabs;
				EventDelegate.Add(tab.onClickWhenSelecting, () => cm.TabSelected(tab));
			}
			cm.activeTab.isSelected = true;
			cm.countdownTimeLabel.transform.SetParent(cm.countdownParentObject.transform, false);
			cm.newlyCompletedIndicatorObject.transform.SetParent(cm.completedTab.transform, false);
			cm.newlyCompletedIndicatorLabel.transform.SetParent(cm.newlyCompletedIndicatorObject.transform, false);
			Hide(cm.newlyCompletedIndicatorObject, cm.countdownParentObject, cm.loadingIndicator);
			cm.galleryTitleLabel.transform.SetParent(cm.galleryRootObject.transform, false);
			GameObject polaroids = Child<UIGrid>(cm.galleryRootObject, "polaroids").gameObject;
			cm.challengePolaroids = Enumerable.Range(0, 3).Select(i => NGUITools.AddChild(polaroids, dm.browserItemTemplate).GetComponent<BrowserItemClick>()).ToArray();
			cm.polaroidTargetTransforms = Enumerable.Range(0, 3).Select(i => Child<Transform>(cm.galleryRootObject, "polaroidTarget" + i)).ToArray();
			EventDelegate.Add(Child<UIButton>(cm.galleryRootObject, "continueButton").onClick, cm.ContinueOnPolaroidsPressed);
			EventDelegate.Add(Child<UIButton>(cm.galleryRootObject, "showMeMoreButton").onClick, cm.ShowMeMorePressed);
			Hide(rm.zonePanel, rm.entryPanel, rm.tokenAwardPanel, s.Get<MeshImporter>().uploadProgressObject, rm.competitionDescriptionPanel, s.Get<MeshImporter>().panel, s.Get<ShapeExplorer>().rootObject,
				s.Get<ShapeCapture>().rootPanel, s.Get<ChallengeManager>().galleryRootObject, s.Get<LevelUpStinger>().rootObject, rm.tutorialPromptObject,
				sp.categoryRootPanel, s.Get<VoxelPanelManager>().categoryRootPanel, dm.UIPanel3D, dm.UIPanelGears, dm.UIPanelVoxel, dm.UIPanelDoodler);
			s.Wake();
		}

		static void BuildEditor()
		{
			Scene s = new Scene(typeof(ShapeManager), typeof(ReferenceManagerEditor), typeof(World), typeof(PerfManager), typeof(ProductCreator), typeof(GearsManager), typeof(Controller));
			s.Add<World>(typeof(ModifyTerrain));
			// The selected shape's manipulation buttons are made from icon prefabs: a button with a background and an icon.
			ShapeManager sm = s.Get<ShapeManager>();
			foreach (FieldInfo f in typeof(ShapeManager).GetFields().Where(f => f.Name.EndsWith("Icon") && f.Name != "saveIcon" && f.FieldType == typeof(GameObject)))
			{
				GameObject icon = Prefab("Prefabs/" + f.Name, typeof(UIButtonSelectable), typeof(BoxCollider));
				Child<UISprite>(icon, "Background");
				Child<UISprite>(icon, "Icon");
				f.SetValue(sm, icon);
			}
			s.Fill();
			s.Drop<ShapeManager>(typeof(ShapeManager).GetFields().Where(f => f.Name.StartsWith("_") && f.FieldType == typeof(GameObject)).Select(f => f.Name).ToArray()); // made at run time
			s.Get<ReferenceManagerEditor>().baseObject.AddComponent<MeshRenderer>();
			s.Get<ModifyTerrain>().blockSizeIconSizes = new[] { new Vector2(16, 16), new Vector2(24, 24), new Vector2(32, 32), new Vector2(40, 40), new Vector2(48, 48) };
			s.Wake();
		}

		/// <summary>What a scene object of the first type carries besides: UI cameras raycast for NGUI, clickables have colliders.</summary>
		static readonly (Type, Type)[] Companions =
		{
			(typeof(Camera), typeof(UICamera)), (typeof(UIButton), typeof(BoxCollider)), (typeof(UIButton), typeof(UISprite)), (typeof(UIButtonSelectable), typeof(BoxCollider)),
			(typeof(ColorPicker), typeof(BoxCollider)), (typeof(ViewShape), typeof(MeshFilter)), (typeof(UIInput), typeof(SL_NGUIInput)),
			(typeof(UIScrollView), typeof(UIPanel)),
		};

		/// <summary>
		/// A scene being built: one root object per manager, inactive while it is set up. The managers are added in order, given
		/// their inspector values, linked to each other and filled with blank scene objects, then woken in order (Awake/OnEnable).
		/// </summary>
		sealed class Scene
		{
			readonly List<Component> managers = new List<Component>();

			public Scene(params Type[] types)
			{
				foreach (Type t in types)
				{
					GameObject go = new GameObject(t.Name);
					go.SetActive(false);
					managers.Add(go.AddComponent(t));
				}
			}

			public T Get<T>() where T : Component => (T)managers.First(m => m is T);

			/// <summary>Adds a manager on the object of T (one that finds it with GetComponent).</summary>
			public void Add<T>(Type type) where T : Component => managers.Add(Get<T>().gameObject.AddComponent(type));

			public void Fill()
			{
				foreach (Component c in managers) Link(c);
				foreach (Component c in managers) EngineHost.FillSceneReferences(c, 3);
				foreach (Component c in managers)
					foreach (FieldInfo f in c.GetType().GetFields().Where(f => f.FieldType == typeof(Material) && f.GetValue(c) == null))
						f.SetValue(c, new Material(Shader.Find("Standard")) { name = f.Name });
				foreach (Renderer r in managers.SelectMany(m => m.GetComponentsInChildren<Renderer>(true)).Where(r => r.sharedMaterial == null))
					r.sharedMaterial = new Material(Shader.Find("Standard")) { name = r.name };
				// What a scene's objects carry besides the referenced component.
				foreach ((Type on, Type add) in Companions)
					foreach (Component c in managers.SelectMany(m => m.GetComponentsInChildren(on, true)).ToList())
						if (c.GetComponent(add) == null) c.gameObject.AddComponent(add);
				foreach (ColorPicker picker in managers.SelectMany(m => m.GetComponentsInChildren<ColorPicker>(true)))
					picker.uiTex.mainTexture = Palette();
			}

			public void Wake() => managers.ToList().ForEach(c => c.gameObject.SetActive(true));

			/// <summary>Points every empty field whose type is one of the scene's managers at that manager.</summary>
			void Link(Component c)
			{
				for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.FieldType.Assembly != typeof(SocialManager).Assembly || !ReferenceEquals(f.GetValue(c), null)) continue;
						Component m = managers.Find(s => f.FieldType.IsInstanceOfType(s));
						if (m != null) f.SetValue(c, m);
					}
			}

			/// <summary>Leaves these fields of T empty (objects this variant's scene doesn't hold, or that are set at run time).</summary>
			public void Drop<T>(params string[] fields) where T : Component
			{
				T c = Get<T>();
				foreach (string name in fields)
				{
					FieldInfo f = typeof(T).GetField(name);
					if (f.GetValue(c) is Component blank) UnityEngine.Object.DestroyImmediate(blank.gameObject);
					f.SetValue(c, null);
				}
			}
		}

		static ShapeExplorer.ShapePackData[] Packs(params string[] categories) =>
			categories.Select(c => new ShapeExplorer.ShapePackData { packName = c, packCategory = c }).ToArray();

		/// <summary>A popup's buttons show a label and tell the popup when clicked (buttonLeft: OnLeftButtonClicked).</summary>
		static GameObject Popup(GameObject go)
		{
			MonoBehaviour popup = go.GetComponents<MonoBehaviour>().First(c => c.GetType().Name.EndsWith("Popup"));
			EngineHost.FillSceneReferences(popup);
			if (popup is SimplePopup sp)
			{
				sp.borderTransform.gameObject.AddComponent<UISprite>();
				sp.toggle.gameObject.SetActive(false); // shown by the popups that ask for it
			}
			foreach (FieldInfo f in popup.GetType().GetFields().Where(f => f.FieldType == typeof(UIButtonSelectable) && f.Name.StartsWith("button")))
			{
				GameObject button = ((UIButtonSelectable)f.GetValue(popup)).gameObject;
				Child<UILabel>(button, "Label");
				button.AddComponent<PopupButton>().message = "On" + f.Name.Substring(6) + "ButtonClicked";
			}
			return go;
		}

		/// <summary>"moduleSelectionPrefab" is the prefab "Popups/ModuleSelection".</summary>
		static string PopupName(string field) => "Popups/" + char.ToUpperInvariant(field[0]) + field.Substring(1).Replace("Prefab", "");

		static void Set(Component c, string field, object value) => c.GetType().GetField(field).SetValue(c, value);

		/// <summary>Panels that the scene holds hidden until the code shows them.</summary>
		static void Hide(params GameObject[] panels) => Array.ForEach(panels, go => go.SetActive(false));

		static T Child<T>(GameObject parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		/// <summary>A prefab (an asset, not in the scene; path as for Resources.Load) carrying the given components, their references filled.</summary>
		static GameObject Prefab(string path, params Type[] components)
		{
			GameObject go = new GameObject(Path.GetFileName(path));
			go.SetActive(false);
			foreach (Type t in components) EngineHost.FillSceneReferences(go.AddComponent(t));
			EngineHost.RegisterResource(path, go);
			go.SetActive(true);
			return go;
		}

		/// <summary>What a popup's button is wired to in the scene: the click goes to the popup as a message.</summary>
		public sealed class PopupButton : MonoBehaviour
		{
			public string message;

			void OnClick() => SendMessageUpwards(message, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>A thumbnail of the module selection popup (named for its screen): closes the popup and opens that screen.</summary>
		public sealed class ModuleThumbnail : MonoBehaviour
		{
			void OnClick()
			{
				Destroy(PopupManager.Instance.currentMenuPopup.transform.parent.gameObject);
				if (name == "challengesThumbnail") ChallengeManager.Instance.ShowChallengeScreen();
				else Competition.Instance.DisplayCompetitionZone(true);
			}
		}

		/// <summary>A colour-picker image: a spread of colours.</summary>
		static Texture2D Palette()
		{
			Texture2D tex = new Texture2D(16, 8);
			tex.SetPixels(Enumerable.Range(0, 128).Select(i => new Color(i % 16 / 15f, i / 16 / 7f, 1f - i % 16 / 15f)).ToArray());
			tex.Apply();
			return tex;
		}
	}
}
