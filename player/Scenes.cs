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
			foreach (string name in new[] { "TTFTextFontStore", "TTFTextFontStoreChinese" }) EngineHost.RegisterScene(name, () => FontStore(name));
		}

		/// <summary>The font store scene: its fonts are the ones its bundle (shipped under StreamingAssets) names, one a line.</summary>
		static void FontStore(string name)
		{
			Scene s = new Scene(typeof(TTFTextFontStore));
			string bundle = Path.Combine(Application.streamingAssetsPath, "AssetBundles", name == "TTFTextFontStore" ? "scene_font_store" : "scene_font_store_chinese");
			if (File.Exists(bundle)) s.Get<TTFTextFontStore>().embeddedFonts.AddRange(File.ReadAllLines(bundle).Select(f => new TTFTextFontStoreFont { fontid = f }));
			s.Wake();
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
			s.Add<MakerAssets>(typeof(InAppPurchaseManager)); // the billing connection
			SocialManager sm = s.Get<SocialManager>();
			sm.protocol = "http://";
			sm.appServerAddressLive = sm.appServerAddressDebug = sm.appServerAddressFallback = ServerAddress;
			sm.webServerAddress = sm.webServerAddressFallback = "http://" + ServerAddress;
			// Worker mode: PRODUCT_CREATOR names what the worker makes (Avatar = covers, STLFile, BabylonScene, ImportedMesh).
			if (Enum.TryParse(Environment.GetEnvironmentVariable("PRODUCT_CREATOR"), out EnuProductType product))
			{
				sm.isImageMaker = true;
				sm.productCreatorType = product;
			}
			if (Enum.TryParse(Environment.GetEnvironmentVariable("APPLICATION"), out EnuApplication app)) sm.application = app; // the variant (Pictodeck: the deck designer)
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
			rs.meshCreator.transform.localScale = Vector3.one * 5f; // its drawing area spans the canvas's middle
			EngineHost.FillSceneReferences(Child<RuntimeEditor>(rs.meshCreator, "runtimeEditor"));
			lr.loginStep1 = new GameObject("loginStep1");
			lr.loginStep1.transform.SetParent(rs.loginScreenCamera.transform, false);
			lr.loginStep1.SetActive(false);
			lr.existingUsernameInputStep1 = Child<UIInput>(lr.loginStep1, "existingUsernameInputStep1");
			lr.passwordStep1Input = Child<UIInput>(lr.loginStep1, "passwordStep1Input");
			lr.loginButtonStep1 = Child<UIButton>(lr.loginStep1, "loginButtonStep1").gameObject;
			// While empty, the name inputs show "Username" on their label (the code refuses that name).
			lr.existingUsernameStep1 = InputLabel(lr.existingUsernameInputStep1, "Username");
			lr.newUsernameStep1 = Child<UIInput>(lr.gameObject, "newUsernameStep1");
			lr.newUserInputLabel = InputLabel(lr.newUsernameStep1, "Username");
			PopupManager pm = s.Get<PopupManager>();
			foreach (string f in new[] { "popupInfoPrefab", "popupInfoLicensePrefab", "popupInfo2RowPrefab", "replaceSubmissionPopupPrefab", "popupEditMeshInfoPrefab" })
				Set(pm, f, Popup(Prefab(PopupName(f), typeof(UIPanel), typeof(SimplePopup))));
			foreach (string f in new[] { "sendSTLPrefab", "sendSTLGearsPrefab", "reportDesignPrefab", "proxyDetailsPopupPrefab", "popupSchoolDetailsPrefab", "popupFeedbackPrefab" })
				Set(pm, f, Popup(Prefab(PopupName(f), typeof(UIPanel), typeof(TextInputPopup))));
			pm.popupEditMeshInfoPrefab.GetComponent<SimplePopup>().buttonCenter.gameObject.SetActive(false); // save and cancel only
			pm.replaceSubmissionPopupPrefab.GetComponent<SimplePopup>().buttonCenter.gameObject.SetActive(false); // replace or keep: a yes/no popup
			pm.moduleSelectionPrefab = Prefab("Popups/ModuleSelection"); // its popup sits on a child
			GameObject modules = Child<UniflowGallery>(Popup(Child<SimplePopup>(pm.moduleSelectionPrefab, "ModuleSelection").gameObject), "uniflowGallery").gameObject; // the modules' thumbnails
			// A click on a module's thumbnail starts a new design in it; each has an export add-on badge, hidden once the module's export is unlocked.
			foreach ((string module, EnuDesignType type) in new[] { ("Shaper", EnuDesignType.Shaper), ("Character", EnuDesignType.Avatar), ("Blocker", EnuDesignType.Voxel),
				("Doodler", EnuDesignType.Doodler), ("Toy Designer", EnuDesignType.ToyDesigner), ("Gears", EnuDesignType.Gears) })
			{
				ModuleButton button = Child<ModuleButton>(modules, module);
				button.module = type;
				Child<UILabel>(button.gameObject, "Label").text = module;
				EventManager buy = Child<EventManager>(button.gameObject, "buyExport");
				buy.clicktype = EventManager.enuClickType.ShowModulePurchase;
				HideIfUnlocked badge = buy.gameObject.AddComponent<HideIfUnlocked>();
				badge.type = type;
				badge.toHide = Child<UISprite>(buy.gameObject, "badge").gameObject;
			}
			foreach (string screen in new[] { "challengesThumbnail", "competitionThumbnail" }) Child<ModuleThumbnail>(modules, screen).gameObject.AddComponent<BoxCollider>();
			pm.loadingIndicatorPrefab = Prefab("Popups/LoadingIndicator", typeof(UIPanel), typeof(LoadingIndicator));
			pm.uploadProgressBarPrefab = Prefab("Popups/UploadProgressBar", typeof(UIPanel), typeof(UploadProgressBar));
			pm.imageEditorPrefab = Prefab("Popups/ImageEditor", typeof(UIPanel), typeof(ImageEditor));
			Child<UITexture>(pm.imageEditorPrefab, "photo"); // placed by dragging and pinching; OK sends what the frame shows
			foreach (string b in new[] { "Ok", "Cancel" }) Child<PopupButton>(pm.imageEditorPrefab, "button" + b).message = "On" + b + "ButtonClicked";
			PopupUserPassword password = Prefab("Popups/PopupChangePassword", typeof(UIPanel), typeof(PopupUserPassword)).GetComponent<PopupUserPassword>();
			password.popupType = PopupUserPassword.PopupType.CHANGE;
			password.passwordSubmitButton.AddComponent<PopupButton>().message = "SubmitPassword";
			s.Get<UserSettings>().popupChangePasswordPrefab = password.gameObject;
			s.Fill();
			lr.autoLoginCubeLoadingParent.SetActive(false);
			Button(lr.backButton, () => lr.OnBackButtonClicked()); // the top bar's back button
			LoginSteps(lr, rs.loginScreenCamera.gameObject);
			MaskedMakers mm = s.Get<MaskedMakers>(); // the speech bubbles hold their labels
			Into(mm.boySpeechBubble, mm.boySpeechLabel.gameObject.AddComponent<TypewriterEffect>());
			Into(mm.girlSpeechBubble, mm.girlSpeechLabel.gameObject.AddComponent<TypewriterEffect>());
			lr.usernameListStep1.items.Add("New User"); // the first entry; known users follow
			if (sm.application == EnuApplication.Pictodeck) DeckVariant(rs);
			else s.Drop<ReferenceManagerSplash>("wheelsColorPicker", "trucksColorPicker"); // the deck variant's
			rs.micInput.enabled = false; // no microphone here
			s.Drop<PopupManager>("currentMenuPopup", "currentTextPopup"); // set while a popup is open
			s.Drop<UserSettings>("licenceInputLoadingIndicator"); // set while a licence code is checked
			s.Drop<LoginRegistationManagerNew>("makersLogoTweener", "mainPanelTweener"); // the logo animation
			s.Drop<LoginRegistationManagerNew>("popupCreateStudent", "popupPasswordAsk"); // set while open
			s.Drop<UserSettings>("popupPassword"); // set while open
			Hide(s.Get<Competition>().zonePanel, rs.infoPanel, s.Get<UserSettings>().profileMasterPanel);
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
			foreach (Type t in new[] { typeof(CameraOrbit), typeof(TweenTransform), typeof(UIViewport), typeof(UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration),
				typeof(UnityStandardAssets.ImageEffects.BloomOptimized), typeof(UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion) })
				rs.editorShapesCamera.gameObject.AddComponent(t);
			rs.editorShapesCamera.transform.rotation = Quaternion.Euler(330f, 0f, 0f); // the shaper's view: tilted 60 degrees down onto the base (CameraOrbit reads x - 270)
			CameraOrbit orbit = rs.editorShapesCamera.GetComponent<CameraOrbit>();
			orbit.distance = 150f; // within its zoom range (85-200 mm)
			// The editor camera's saved views are in the units of a rig scaled 1/400: the default views look at the origin from ~114 units.
			Transform rig = Child<Transform>(rs.gameObject, "editorCameraRig");
			rig.localScale = Vector3.one * 0.0025f;
			rs.editorShapesCamera.transform.SetParent(rig, false);
			rs.editorShapesCamera.transform.position = rs.editorShapesCamera.transform.rotation * Vector3.back * orbit.distance; // its orbit place about the platform (at the origin), where a design is shown from
			UserSettings us = s.Get<UserSettings>();
			us.internalCategories = new[] { "_drawn", "_imported" };
			us.internalCategoriesVoxel = new[] { "_mine", "_community" };
			us.internalCategoriesHero = new[] { "_hero" };
			us.qualityPopupList.items.AddRange(new[] { "Fastest", "Simple", "Good", "Great", "Beautiful", "Fantastic", "Perfection" });
			us.connectionIndicatorLabel.gameObject.AddComponent<TweenColor>();
			EventDelegate.Add(us.buttonMyDesigns.onClickWhenSelecting, () => us.OnShowMyDesignsClicked());
			EventDelegate.Add(us.buttonHero.onClickWhenSelecting, us.OnShowHeroClicked);
			// The blocker settings (a click on the toggle tells them): grid lines on the blocks, the large editing area (its two pictures).
			EventDelegate.Add(us.blockerGridToggle.gameObject.AddComponent<UIButton>().onClick, () => us.OnBlockerLinesToggled());
			UISprite areaNormal = Child<UISprite>(us.blockerEditingAreaToggle.gameObject, "normal"), areaLarge = Child<UISprite>(us.blockerEditingAreaToggle.gameObject, "large");
			EventDelegate.Add(us.blockerEditingAreaToggle.gameObject.AddComponent<UIButton>().onClick, () => us.OnBlockerEditAreaToggled(areaNormal, areaLarge));
			EventDelegate.Add(us.buttonProfile.onClickWhenSelecting, us.OnShowProfileMasterPanelClicked);
			EventDelegate.Add(us.buttonSettings.onClickWhenSelecting, us.OnShowSettingsClicked);
			// The tabs are one group under their parent; the profile button that opens the panel is the one HideMasterPanel lets go of.
			foreach (UIButtonSelectable tab in new[] { us.buttonProfile, us.buttonHero, us.buttonMyDesigns, us.buttonSettings, us.buttonQuestion }) tab.selectableButtonRoot = us.transform;
			s.Drop<UserSettings>("buttonProfileSettings");
			us.buttonProfileSettings = us.buttonProfile;
			us.addChangePasswordButton.AddComponent<SL_NGUILabel>(); // its label's key says add or change
			us.languageList.items.AddRange(new[] { "English (GB)", "English (US)", "Chinese (Simplified) (中文)", "Chinese (Traditional) (中文)", "Japanese (日本人)", "Korean (한국인)", "Persian (ف)" });
			EventDelegate.Add(us.languageList.onChange, us.OnLanguageOptionChanged);
			EventDelegate.Add(lr.languageListLogin.onChange, us.OnLanguageOptionChanged);
			lr.languageListLogin.items.AddRange(us.languageList.items);
			EventDelegate.Add(us.showTipButtonsCheckbox.onChange, us.OnShowTipsCheckboxChanged);
			// The teachers' dashboard button (shown for teachers) asks whether to leave for the dashboard.
			us.dashboardButton.SetActive(false);
			Button(us.dashboardButton, us.OnDashboardButtonPresssed);
			Button(Child<UIButton>(us.dashboardLeaveQuestion, "yesButton").gameObject, us.GoToTeachersDashboard);
			Button(Child<UIButton>(us.dashboardLeaveQuestion, "noButton").gameObject, us.HideDashboardLeaveObject);
			us.dashboardLeaveQuestion.SetActive(false);
			// The settings toggles: a click flips the toggle, then tells the settings, handing on the toggle's labels.
			foreach ((UIToggle toggle, string handler, int labels) in new[] { (us.qualityToggle, "OnQualityToggleToggled", 4),
				(us.subtractIntersectProcessingToggle, "OnSubtractIntersectProcessingToggled", 2) })
			{
				EventDelegate click = new EventDelegate(us, handler);
				for (int i = 0; i < labels; i++)
					click.parameters[i].value = Child<UILabel>(toggle.gameObject, typeof(UserSettings).GetMethod(handler).GetParameters()[i].Name);
				EventDelegate.Add(toggle.gameObject.AddComponent<UIButton>().onClick, click);
			}
			us.qualityToggle.transform.Find("message").gameObject.AddComponent<SL_NGUILabel>().localizedKey = "UserSettingsQualityExplanationManual"; // the explanation shown under it (off: manual)
			// The question page: its popup holds the question input, the ask button and the too-short error.
			EventDelegate.Add(us.buttonQuestion.onClickWhenSelecting, us.OnShowQuestionClicked);
			us.questionPanelPopup.transform.SetParent(us.questionSettings.transform, false);
			foreach (Component c in new Component[] { us.questionInput, us.questionErrorObject.transform, Child<UIButton>(us.questionPanelPopup, "askButton") })
				c.transform.SetParent(us.questionPanelPopup.transform, false);
			EventDelegate.Add(us.questionPanelPopup.transform.Find("askButton").GetComponent<UIButton>().onClick, us.OnAskButtonPressed);
			Button(Child<UIButton>(us.questionSettings, "closeButton").gameObject, () => { us.OnHideQuestionClicked(); us.buttonQuestion.ChangeSelection(false); }); // the page's close button lets go of its button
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
			// The profile settings page (shown by its button) holds the metric (on) / imperial toggle.
			us.measurementSystemToggle.transform.SetParent(us.profileSettings.transform, false);
			us.measurementSystemToggle.startsActive = true;
			EventDelegate.Add(us.measurementSystemToggle.onChange, () => us.OnMeasurementsToggled(null, null));
			Hide(us.profileSettings);
			us.unlockCodeInput.gameObject.AddComponent<BoxCollider>(); // locked once a licence is applied
			// The connection settings: a click on the online or proxy toggle tells the settings; the proxy toggle's parts.
			foreach ((UIToggle toggle, string handler) in new[] { (us.onlineToggle, "OnGoOfflineToggled"), (us.proxyEnabledToggle, "SetEnabledStateOfProxyElements") })
			{
				EventDelegate click = new EventDelegate(us, handler);
				click.parameters[0].value = toggle;
				EventDelegate.Add(toggle.gameObject.AddComponent<UIButton>().onClick, click);
			}
			us.onlineToggle.startsActive = true;
			us.proxyEnabledToggle.gameObject.AddComponent<BoxCollider>();
			Child<UILabel>(us.proxyEnabledToggle.gameObject, "Label");
			foreach (string part in new[] { "Background", "Checkmark" }) Child<UISprite>(us.proxyEnabledToggle.gameObject, part);
			us.proxyOverrideLabel.gameObject.AddComponent<SL_NGUILabel>().localizedKey = "ConnectionProxyDisabled"; // the proxy toggle starts off
			TutorialManager tm = s.Get<TutorialManager>();
			// The prompts are localisation keys (ShaperPrompts<stage>, …): each array's length is the stage where its tutorial ends.
			tm.shaperPrompts = new string[37];
			tm.blockerPrompts = new string[19];
			tm.doodlerPrompts = new string[12];
			tm.avatarPrompts = new string[16];
			tm.encouragingSlogans = new string[4];
			tm.fireworkPrefabs = new[] { Prefab("Prefabs/Firework", typeof(ParticleSystem)) }; // the last step's fireworks
			Child<UISprite>(tm.pointingHandPrefab, "PointingHandSprite"); // the hand that points at the character editor's silhouette and tabs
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

		/// <summary>
		/// The deck variant's: the wheel and truck colour pickers (hidden until their buttons show them, their colour maps beside
		/// them; each tab colours a material, the wheels' has no middle tab) and its default shape, the "Rectangle" deck (a flat box)
		/// that a new design starts with.
		/// </summary>
		static void DeckVariant(ReferenceManagerSplash rs)
		{
			foreach (MaterialColorPicker p in new[] { rs.wheelsColorPicker, rs.trucksColorPicker })
			{
				p.gameObject.SetActive(false);
				p.colorPicker.transform.SetParent(rs.transform, false);
				p.materialTabLeft = new Material(Shader.Find("Standard"));
				p.materialTabRight = new Material(Shader.Find("Standard"));
			}
			rs.trucksColorPicker.materialTabMiddle = new Material(Shader.Find("Standard"));
			foreach ((UIButtonSelectable b, MaterialColorPicker p) in new[] { (rs.wheelsColorButton, rs.wheelsColorPicker), (rs.trucksColorButton, rs.trucksColorPicker) })
			{
				b.selectableButtonRoot = null; // on its own: a click selects or lets go of it
				EventManager show = b.gameObject.AddComponent<EventManager>(); // shows the picker while selected
				show.clicktype = EventManager.enuClickType.EnableOrDisableObject;
				show.objectToUse = p.gameObject;
			}
			MinMaxPanel minMax = Child<MinMaxPanel>(rs.gameObject, "minMaxPanel"); // minimises or restores the picked panel (its icon turns)
			minMax.panelButtonsEditor = new[] { rs.wheelsColorButton, rs.trucksColorButton };
			minMax.currentPanelInEditor = rs.wheelsColorButton;
			minMax.iconTransform = Child<Transform>(minMax.gameObject, "icon");
			int[][] faces = { new[] { 0, 1, 3, 2 }, new[] { 4, 6, 7, 5 }, new[] { 0, 4, 5, 1 }, new[] { 2, 3, 7, 6 }, new[] { 0, 2, 6, 4 }, new[] { 1, 5, 7, 3 } };
			DataModelMesh deck = new DataModelMesh { uniqueID = "dec0000a-0000-4000-8000-000000000001", meshName = "Rectangle", ownerID = -1, isPublic = true, unlocked = true,
				meshType = DataModel.MeshType.PolyClosed, isBaseDataLoaded = true, uv = new Vector2[8], attachmentPoints = new Vector3[0], attachmentRotations = new Vector3[0],
				vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, ((i >> 2) - 0.5f) * 0.1f)).ToArray(),
				triangles = faces.SelectMany(f => new[] { f[0], f[1], f[2], f[0], f[2], f[3] }).ToArray() };
			EngineHost.RegisterResource("DefaultAssets/Meshes/" + deck.uniqueID, new TextAsset(deck.DoSerializeMetadata()));
			EngineHost.RegisterResource("DefaultAssets/MeshData/" + deck.uniqueID + "_msh", new TextAsset(deck.DoSerializeBase()));
		}

		/// <summary>The login screen's other steps: panels of the login camera holding their inputs and buttons; the buttons' handlers.</summary>
		static void LoginSteps(LoginRegistationManagerNew lr, GameObject screen)
		{
			Into(lr.loginStep1, lr.switch_createPanel, lr.schoologyButton, lr.labelOrLoginWith, lr.loginUserPanel, lr.createNewUserPanel);
			Button(lr.switch_createPanel, lr.OnCreateNewUserButtonPressed);
			Button(lr.schoologyButton, lr.LoginWithOAuth);
			Button(Child<UIButton>(lr.loginStep1, "googleButton").gameObject, lr.LoginWithGoogle);
			Button(Child<UIButton>(lr.loginStep1, "qrButton").gameObject, lr.LoginWithQR);
			Into(lr.createNewUserPanel, lr.newUsernameStep1, lr.okButtonStep1);
			EventDelegate.Add(lr.newUsernameStep1.onSubmit, lr.OnInputUsernameStep1Submit);
			Button(lr.okButtonStep1, lr.OnInputUsernameStep1Submit);
			Into(lr.loginStep1_5, lr.inputUsernameStep1_5, lr.okButtonStep1_5, lr.messageLabelStep1_5);
			EventDelegate.Add(lr.inputUsernameStep1_5.onSubmit, lr.OnInputUsernameStep1_5Submit);
			Into(lr.schoolQuestionPanel, lr.messageLabelStep2, lr.inputLicenceStep2, lr.iconLicenceTick, lr.skipLicenceButtonStep2);
			Into(lr.categorySectionStep3a, lr.labelLicenceDescriptionStep3a, lr.categoryListStep3a);
			Into(lr.loginStep3a, lr.categorySectionStep3a, lr.inputFullNameStep3a, lr.inputPasswordStep3a, lr.okButtonStep3a);
			Into(lr.loginStep3b1, lr.okButtonStep3b1, lr.skipButtonStep3b1);
			Into(lr.loginStep3b2, lr.inputPasswordStep3b2, lr.inputEmailStep3b2, lr.schoolNameInputStep3b2, lr.okButtonStep3b2);
			foreach (UIInput input in new[] { lr.inputPasswordStep3a, lr.inputPasswordStep3b2, lr.inputEmailStep3b2 }) Child<UISprite>(input.gameObject, "flash_background");
			// The class login: the class list (it tells its label of a change), the students' grid in a scroll view, a button to add one.
			GameObject scroll = Child<UIScrollView>(lr.massLoginScreen, "studentsScrollView").gameObject;
			Into(scroll, lr.studentsGrid);
			Into(lr.massLoginScreen, lr.classesPopup, lr.classNameLabel, lr.numStudentsLabel);
			EventDelegate.Add(lr.classesPopup.onChange, lr.classNameLabel.MarkAsChanged);
			Button(Child<UIButton>(lr.massLoginScreen, "createStudentButton").gameObject, lr.OnCreateStudentUserButtonPressed);
			GameObject student = Prefab("Prefabs/StudentDetails", typeof(UIButton));
			StudentDetails details = student.AddComponent<StudentDetails>();
			details.labelName = Child<UILabel>(student, "LabelName");
			EngineHost.FillSceneReferences(details);
			details.labelNumDesigns.gameObject.AddComponent<SL_NGUILabel>();
			lr.studentDetailsPrefab = student;
			lr.qrPefab = Prefab("Prefabs/QRScanner", typeof(QRCodeDecodeController)); // the camera's scanner
			lr.createStudentPopupPrefab = Prefab("Popups/PopupCreateStudent", typeof(UIPanel), typeof(PopupCreateAccount));
			PopupCreateAccount create = lr.createStudentPopupPrefab.GetComponent<PopupCreateAccount>();
			foreach (UIInput input in new[] { create.usernameUIInput, create.nicknameUIInput, create.passwordUIInput }) Child<UISprite>(input.gameObject, "border");
			create.submitButton.AddComponent<PopupButton>().message = "OnSubmitCreateStudent";
			foreach (GameObject panel in new[] { lr.loginStep0, lr.loginStep1_5, lr.schoolQuestionPanel, lr.loginStep2,
				lr.loginStep2b, lr.loginStep3a, lr.loginStep3b1, lr.loginStep3b2, lr.massLoginScreen, lr.qrUIPanel })
			{
				panel.transform.SetParent(screen.transform, false);
				panel.SetActive(false);
			}
		}

		/// <summary>Puts the items (components or objects) into the panel.</summary>
		static void Into(GameObject panel, params object[] items)
		{
			foreach (object item in items) (item is GameObject go ? go.transform : ((Component)item).transform).SetParent(panel.transform, false);
		}

		static void Button(GameObject go, EventDelegate.Callback onClick) => EventDelegate.Add((go.GetComponent<UIButton>() ?? go.AddComponent<UIButton>()).onClick, onClick);

		/// <summary>The input's label, showing the default text while the input is empty.</summary>
		static UILabel InputLabel(UIInput input, string defaultText)
		{
			input.label = Child<UILabel>(input.gameObject, "Label");
			input.label.text = defaultText;
			return input.label;
		}

		// The start scene also holds the editors' UI: ShapeEditor (ReferenceManagerStart.shapeEditor names it), MeshImporter and
		// ShapeCapture (DesktopInputManager reads their Instance every frame, before the editor scene is loaded).
		static void BuildStart()
		{
			Scene s = new Scene(typeof(ReferenceManagerStart), typeof(DesignManager), typeof(SelectedGalleryItem), typeof(Search),
				typeof(DesktopInputManager), typeof(MeshImporter), typeof(ShapeCapture), typeof(GetSnapShot), typeof(LevelUpStinger), typeof(ShapeExplorer), typeof(ChallengeManager), typeof(ShapeEditor),
				typeof(PopulateAssets), typeof(ShapePanelManager), typeof(VoxelPanelManager), typeof(TextPanelState),
				typeof(HelpManager), typeof(HeroEditor), typeof(CompleteStepsHandler));
			s.Add<ReferenceManagerStart>(typeof(GenericEventHandler)); // hides an open slide-out panel on a click elsewhere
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
			// The hero editor's hero (a body, the places of its parts) and part button (lock and clash marks); hair colours. The parts
			// are prefabs named by their slot and name; their key colours (blue only) take the colours of presets, skin or hair.
			HeroEditor he = s.Get<HeroEditor>();
			he.editorHeroPrefab = Prefab("Prefabs/EditorHero", typeof(Hero));
			Child<MeshRenderer>(he.editorHeroPrefab, "body").transform.SetAsFirstSibling();
			he.partButtonPrefab = Prefab("Prefabs/HeroPartButton", typeof(UIButton));
			foreach (string mark in new[] { "lock", "incompatible" }) Child<Transform>(he.partButtonPrefab, mark);
			he.hairColours = new[] { new Color(0.61f, 0.37f, 0.05f), Color.black, new Color(0.95f, 0.8f, 0.3f), new Color(0.7f, 0.2f, 0.1f), Color.grey };
			EngineHost.RegisterResource("background/cape", new Texture2D(4, 4)); // the costume slot's parts are textures on the body
			foreach ((string part, float key) in new[] { ("hair/spiky", 0.93f), ("eye/round", 0.5f), ("head/crown", 0.5f) })
			{
				HeroPart heroPart = Prefab(part, typeof(MeshRenderer), typeof(HeroPart)).GetComponent<HeroPart>();
				heroPart.crep = new[] { new VacuumShaders.TextureAdjustments.Adjust_ColorReplace(true) { keyColor = new Color(0f, 0f, key) } };
				heroPart.presets = new List<ColorPreset> { new ColorPreset { primary = Color.red, secondary = Color.white, replacements = new[] { Color.red } },
					new ColorPreset { primary = Color.green, secondary = Color.white, replacements = new[] { Color.green } } };
			}
			// The text tool: its panel (first child, shown while a text is selected), the 3D text maker, the input the text is typed in.
			TextPanelState tp = s.Get<TextPanelState>();
			GameObject textPanel = Child<UIPanel>(tp.gameObject, "textPanel").gameObject;
			tp.text3d = rm.text3d = Child<TTFText>(tp.gameObject, "text3d").gameObject; // also the maker that text undo rebuilds with (ShapeManager.Text3d)
			tp.inputField = Child<UnityEngine.UI.InputField>(textPanel, "inputField");
			tp.gameObject.AddComponent<TextChanged>();
			ShapePanelManager sp = s.Get<ShapePanelManager>();
			sp.categoryButton = Child<UIButton>(sp.gameObject, "categoryButton").gameObject; // opens the shaper drawer's categories
			EventDelegate.Add(sp.categoryButton.GetComponent<UIButton>().onClick, sp.CategoryButtonPressed);
			SelectedGalleryItem sg = s.Get<SelectedGalleryItem>();
			sg.photoPrefab = Prefab("Prefabs/PhotoSelector", typeof(PhotoSelector));
			sg.photoPrefab.GetComponent<PhotoSelector>().Reset(); // an empty slot
			sg.titleTextbox = Child<UIInput>(sg.gameObject, "TitleTextbox").gameObject;
			// The gallery: a scroll view of 4 x 4 recycled design cards.
			DesignManager dm = s.Get<DesignManager>();
			// The card's "get STL in the app": only where the export rights that EventManager.ShowExportPopup reads allow the design's module; else where that leads.
			EventDelegate.Add(Child<UIButton>(sg.gameObject, "buttonDownloadStl").onClick, () =>
			{
				SocialManager so = SocialManager.Instance;
				bool allowed = SocialManager.IsLoggedIn && !SocialManager.IsDefaultUser && dm.selectedDesign.designType switch
				{
					EnuDesignType.Avatar => so.m_bCanExportAvatar, EnuDesignType.Doodler => so.m_bCanExportDoodler, EnuDesignType.Shaper => so.m_bCanExportKeychain,
					EnuDesignType.Voxel => so.m_bCanExportBlocker, EnuDesignType.ToyDesigner => so.m_bCanExportToyDesigner, EnuDesignType.Gears => so.m_bCanExportGears, _ => true
				};
				if (allowed) dm.SelectStlDownloadMethod(true);
				else EventManager.ShowExportPopup();
			});
			rm.homePageCamera = Child<Camera>(rm.gameObject, "homePageCamera");
			dm.galleryRoot = Child<Transform>(rm.homePageCamera.gameObject, "galleryRoot").gameObject;
			dm.gridPanel = Child<UIScrollView>(dm.galleryRoot, "gridPanel").gameObject;
			dm.gridPanel.GetComponent<UIScrollView>().verticalScrollBar = Child<UIScrollBar>(dm.galleryRoot, "scrollBar");
			dm.wrapContent = Child<UIWrapContent>(dm.gridPanel, "wrapContent");
			dm.wrapContent.columnCount = 4;
			dm.browserItemTemplate = Prefab("Prefabs/BrowserItem", typeof(BrowserItemClick));
			dm.browserItemTemplate.GetComponent<BrowserItemClick>().winnerRibbonObject.AddComponent<UISprite>(); // a winner's or runner-up's ribbon
			dm.selectedGalleryItemRoot = sg.gameObject; // a design's card, hidden until one is opened
			for (int i = 0; i < 16; i++) NGUITools.AddChild(dm.wrapContent.gameObject, dm.browserItemTemplate).name = "design" + i;
			PopulateAssets pa = s.Get<PopulateAssets>();
			pa.shapeItemPrefab = Prefab("Prefabs/ShapeItem", typeof(OnDragShape));
			pa.shapeItemPrefab.GetComponent<OnDragShape>().lockIconObject.AddComponent<UISprite>(); // the chains, broken when it is unlocked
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
			se.cardPrefab = Prefab("Prefabs/Card", typeof(Card), typeof(ShopCard));
			Child<UITexture>(se.cardPrefab, "picture");
			se.dummyCardPrefab = Prefab("Prefabs/DummyCard", typeof(MeshRenderer));
			s.Fill();
			EventDelegate.Add(dm.endGroupButton.onClick, dm.EndGrouping); // shown while grouping
			Child<UISlider>(rm.bendShapePanel, "bendAmountSlider"); // the bend panel's angle
			ShapeCapture sc = s.Get<ShapeCapture>();
			EventDelegate.Add(Child<UIButton>(sc.rootPanel, "captureButton").onClick, sc.Capture); // the capture step's buttons
			EventDelegate.Add(Child<UIButton>(sc.rootPanel, "skipCaptureButton").onClick, () => sc.Cancel(true));
			EventDelegate.Add(tp.fontPopupEx.onChange, tp.OnFontChange);
			tp.fontPopupEx.items.Add("EditorScreen1"); // the default font (its name in the language once TextPanelState fills the list)
			EventDelegate.Add(Child<UIButton>(dm.UIPanel3D, "textButton").onClick, tp.StartWritingNewText); // the shaper's "add text" button
			rm.colorPicker.tag = "ColorPicker"; // the shaper's main picker (the eye dropper's); its material sliders:
			EventDelegate.Add(rm.sliderMetallic.onChange, rm.colorPicker.OnMetallicChange);
			EventDelegate.Add(rm.sliderSmoothness.onChange, rm.colorPicker.OnSmoothnessChange);
			EventDelegate.Add(rm.sliderNormalStrength.onChange, rm.colorPicker.OnNormalStrengthChange);
			foreach (UISlider slider in new[] { rm.sliderMetallic, rm.sliderSmoothness, rm.sliderNormalStrength }) slider.transform.SetParent(rm.shaperCustomColorPickerPanel.transform, false); // shown with the picker
			s.Drop<ReferenceManagerStart>("currentColor"); // set when a palette colour is picked
			s.Drop<DesignManager>("selectedGalleryItem"); // set when a design card is picked
			s.Drop<SelectedGalleryItem>("dynamicCommentObj"); // set while a comment is written
			// The card's edit and customise buttons open the editor; their names tell the action.
			foreach ((GameObject b, string name) in new[] { (sg.editButton, "Button (Edit)"), (sg.customiseButtonSmall, "Button (Customise)") })
			{
				b.name = name;
				b.AddComponent<EventManager>().clicktype = EventManager.enuClickType.SwitchToEditor;
			}
			// The editor's offer of another user's design (shown when it is opened): the curator's words and the button that accepts them.
			dm.buyDesignLabel.transform.SetParent(dm.buyDesignControls.transform, false);
			Button(Child<UIButton>(dm.buyDesignControls, "buyDesignButton").gameObject, dm.PurchaseActiveDesign);
			dm.buyDesignControls.SetActive(false);
			s.Drop<ShapeEditor>("meshCreator"); // the first scene's
			// The blocker's tools (its mode buttons): one group of buttons on its panel (picking one lets go of the others); "add" is picked at first.
			Transform tools = Child<Transform>(dm.UIPanelVoxel, "blockerTools").transform;
			foreach (UIButtonSelectable b in rm.allBlockerModeButtons = new[] { rm.selectableCamera, rm.selectableAdd, rm.selectableBoxAdd, rm.selectableFace, rm.selectableBrushAdd,
				rm.selectableFillPaint, rm.selectableSubtract, rm.selectableBoxPaint, rm.selectablePaint, rm.selectableBoxSubtract })
			{
				b.transform.SetParent(tools, false);
				b.selectableButtonRoot = tools;
				EventDelegate.Add(b.onClickWhenSelecting, () => rm.SelectedBlockerMode(b));
			}
			rm.selectableAdd.isSelected = true;
			EventDelegate.Add(rm.blockSizeSlider.onChange, rm.SetBlockSize); // the block size: 1, 2, 3, 4 or 5 a side
			foreach (string model in new[] { "plaque_icon", "keyring_icon", "badge_icon" }) // the doodler's base models (their icon names the model)
			{
				EventManager swap = Child<EventManager>(rm.doodlerShapeGrid, model);
				swap.clicktype = EventManager.enuClickType.SwapDoodlerModels;
				swap.objectToUse = swap.gameObject;
				Child<UISprite>(swap.gameObject, "Icon").spriteName = model;
			}
			// The character editor's buttons: gender, modes and play/pause (SetAvatarMode reads the button's name), the sliders' body parts.
			foreach ((GameObject panel, string[] names, EventManager.enuClickType type) in new[] { (rm.avatarGenderPanel, new[] { "ButtonMale", "ButtonFemale" }, EventManager.enuClickType.SetAvatarMode),
				(rm.avatarModePanel, new[] { "ButtonSliders", "ButtonPose", "ButtonAnimation" }, EventManager.enuClickType.SetAvatarMode),
				(rm.avatarPlayPausePanel, new[] { "ButtonPlay", "ButtonPause" }, EventManager.enuClickType.SetAvatarMode),
				(rm.avatarSilhouettePanel, new[] { "overview", "head", "torso", "arms", "legs" }, EventManager.enuClickType.SetAvatarSliders) })
				foreach (string name in names)
				{
					EventManager button = Child<EventManager>(panel, name);
					button.clicktype = type;
					button.objectToUse = button.gameObject;
				}
			// Its sliders, one a body part (sliderParentObjects, in the silhouette's order), each lengthening that part; the animations' list.
			rm.sliderParentObjects = Controller.SliderGroups.Select((part, i) =>
			{
				UISlider slider = Child<UISlider>(Child<Transform>(rm.UIPanelAvatar, part + "Sliders").gameObject, "lengthSlider");
				EventDelegate.Add(slider.onChange, () => Controller.Instance.SliderMoved(i, slider.value));
				return slider.transform.parent.gameObject;
			}).ToArray();
			rm.avatarPopup.transform.SetParent(rm.avatarAnimationsPanel.transform, false);
			rm.avatarPopup.items.AddRange(new[] { "Idle", "Walk", "Run", "Jump", "Wave", "Dance" });
			EventDelegate.Add(rm.avatarPopup.onChange, rm.OnAnimationSelectionChanged);
			// Its panel: slot buttons (skin, then the hero mesh types in order), the parts' grid and colour presets, skin colours, reset, finish.
			s.Drop<HeroEditor>("editorHero", "heroPanel"); // made from the prefab; the start scene's
			he.heroPanel = rm.heroPanel;
			he.buyButtonObject.AddComponent<UISprite>();
			foreach (Transform t in new[] { he.sortButtonParent, he.skinPanel.transform, he.partPanel.transform }) t.SetParent(rm.heroPanel.transform, false);
			he.partGrid.transform.SetParent(he.partPanel.transform, false);
			foreach (string slot in new[] { "Skin", "Hair", "Eye", "Nose", "Mouth", "Ear", "Beard", "Head", "Costume", "Back", "Hand", "Base", "Aura" })
			{
				UIButtonSelectable b = Child<UISprite>(he.sortButtonParent.gameObject, slot).gameObject.AddComponent<UIButtonSelectable>();
				b.selectableButtonRoot = he.sortButtonParent;
				EventDelegate.Add(b.onClickWhenSelecting, () => he.SlotSelected(slot));
			}
			rm.heroColorPresets = new UISprite[10];
			for (int i = 0; i < 5; i++)
			{
				UIButton preset = Child<UISprite>(he.partPanel, "Preset (" + i + ")").gameObject.AddComponent<UIButton>();
				preset.gameObject.AddComponent<UIButtonScale>();
				Transform swatches = Child<Transform>(preset.gameObject, "swatches");
				rm.heroColorPresets[i * 2] = Child<UISprite>(swatches.gameObject, "primary");
				rm.heroColorPresets[i * 2 + 1] = Child<UISprite>(swatches.gameObject, "secondary");
				EventDelegate.Add(preset.onClick, () => he.SetColourPreset(preset.gameObject));
			}
			foreach ((string name, Color colour) in new[] { ("Skin (light)", new Color(1f, 0.87f, 0.77f)), ("Skin (tan)", new Color(0.87f, 0.67f, 0.5f)), ("Skin (dark)", new Color(0.55f, 0.38f, 0.26f)) })
			{
				UISprite skin = Child<UISprite>(he.skinPanel, name);
				skin.color = colour;
				EventDelegate.Add(skin.gameObject.AddComponent<UIButton>().onClick, () => he.SetSkinColourButtonPressed(skin));
			}
			EventDelegate.Add(Child<UIButton>(rm.heroPanel, "resetButton").onClick, he.ResetHero);
			EventDelegate.Add(Child<UIButton>(rm.heroPanel, "finishButton").onClick, he.FinishButtonPressed);
			// The gears panel (inside the shapes' panel, which gears designs show): the machine's start and stop buttons; the gear settings panel's sliders (a gear reads them by name).
			foreach (string name in new[] { "ButtonStart", "ButtonStop" }) Child<EventManager>(dm.UIPanelGears, name).clicktype = EventManager.enuClickType.ToggleGearMachine;
			foreach ((UISlider slider, string name) in new[] { (rm.gearToothAngleSlider, "Angle"), (rm.gearToothWidthSlider, "Width"), (rm.gearToothCountSlider, "Count"), (rm.gearToothLengthSlider, "Length"),
				(rm.gearToothSkewSlider, "Skew"), (rm.gearToothValleySlider, "Valley"), (rm.gearToothValleyAngleSlider, "ValleyAngle"), (rm.gearToothTwistSlider, "Twist") })
			{
				slider.name = "Slider (" + name + ")";
				slider.transform.SetParent(rm.gearVariablesPanel.transform, false);
			}
			Child<UILabel>(rm.gearToothCountSlider.gameObject, "value_label");
			Hide(rm.gearVariablesPanel); // shown for the selected gear
			Shop(se, dm.UIPanel3D);
			if (SocialManager.Instance.application == EnuApplication.Pictodeck) OrderOptions(dm.UIPanel3D);
			Importer(s.Get<MeshImporter>());
			Hide(s.Get<CompleteStepsHandler>().completeMasterPanel, s.Get<CompleteStepsHandler>().standardRewardPanel, s.Get<LevelUpStinger>().rootObject); // shown when a step is finished, a level reached
			s.Drop<GenericEventHandler>("visiblePanel"); // set while a panel of a group is open
			foreach (UILabel link in new[] { sg.authorLabel, sg.parentTitleLabel, sg.parentAuthorLabel }) link.gameObject.AddComponent<BoxCollider>(); // clickable
			DesignCard(sg, dm);
			GalleryControls(dm, s.Get<Search>());
			// The editors' panels (seen by the editor's UI camera) hold their drawers (grids of shapes); the shaper's has the category button.
			foreach (GameObject panel in new[] { dm.UIPanel3D, dm.UIPanelGears, dm.UIPanelVoxel, dm.UIPanelDoodler }) panel.transform.SetParent(rm.otherUICamera.transform, false);
			foreach ((GameObject grid, GameObject panel) in new[] { (rm.shape3DInShapePanelGrid, dm.UIPanel3D), (rm.shape3DInToyDesignerGrid, dm.UIPanel3D),
				(rm.shape3DInGearsGrid, dm.UIPanelGears), (rm.shape3DInVoxelGrid, dm.UIPanelVoxel), (rm.doodlerShapeGrid, dm.UIPanelDoodler), (sp.categoryButton, dm.UIPanel3D) })
			{
				grid.transform.SetParent(panel.transform, false);
				if (grid != sp.categoryButton) grid.AddComponent<UIGrid>();
			}
			sp.categoryButtonGrid.transform.SetParent(sp.categoryRootPanel.transform, false);
			Hide(cm.challengeDescriptionObject, cm.largeChallengeDescriptionObject); // the editor's challenge card, opened from its button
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
			// The blocker's, doodler's and character's finish buttons (the character's is also the one its tutorial hides); the finish
			// screen's steps (each step button holds its tutorial shield), its activity-feed panel (over the screen), and its title and description inputs.
			rm.doodlerFinishButton.transform.SetParent(dm.UIPanelDoodler.transform, false);
			rm.completeAvatarButton.transform.SetParent(rm.UIPanelAvatar.transform, false);
			UnityEngine.Object.DestroyImmediate(rm.avatarFinishButton);
			rm.avatarFinishButton = rm.completeAvatarButton;
			foreach (GameObject finish in new[] { s.Get<VoxelPanelManager>().finishButton, rm.doodlerFinishButton, rm.completeAvatarButton }) Button(finish, dm.CompleteDesignButtonPressed);
			Button(Child<UIButton>(dm.UIPanelVoxel, "categoryButton").gameObject, s.Get<VoxelPanelManager>().CategoryButtonPressed); // opens the blocker drawer's categories
			GameObject[] steps = { Child<UIButton>(cs.standardBottomPanel, "publicButton").gameObject, Child<UIButton>(cs.standardBottomPanel, "saveImageButton").gameObject,
				Child<UIButton>(cs.standardBottomPanel, "broadcastButton").gameObject, cs.recordButton };
			cs.buttonShields = steps.Select(b => Child<Transform>(b, "shield").gameObject).ToArray();
			cs.broadcastPanel.transform.SetParent(cs.completeMasterPanel.transform, false);
			foreach (Component c in new Component[] { rm.polaroidTitleInput, rm.polaroidDescriptionInput, rm.polaroidAuthorLabel, rm.polaroidUITexture })
				c.transform.SetParent(cs.standardMasterPanel.transform, false);
			foreach (Component c in new Component[] { cs.authorPhoneLabel, cs.authorPhoneTexture, cs.broadcastInput, cs.broadcastUsernameLabel, cs.broadcastTermsToggle, cs.broadcastUserTokenCountLabel })
				c.transform.SetParent(cs.broadcastPanel.transform, false);
			foreach ((GameObject button, EventDelegate.Callback call) in new (GameObject, EventDelegate.Callback)[] { (steps[0], cs.PublicButtonPressed),
				(steps[1], cs.SaveShareButtonPressed), (steps[2], cs.BroadcastButtonPressed), (steps[3], dm.StartRecordingVideo), (Child<UIButton>(cs.broadcastPanel, "sendButton").gameObject, dm.DoActivityShare) })
				Button(button, call);
			EventDelegate.Add(rm.polaroidTitleInput.onSubmit, cs.SubmitDesignTitle);
			EventDelegate.Add(rm.polaroidDescriptionInput.onSubmit, () => dm.SubmitDesignDescription());
			// The editor's canvas settings: background swatches (a selection mark, then the colour; the selected one clicked again
			// opens the custom colour picker), the base size inputs and the measurements button.
			GameObject canvasSettings = Child<Transform>(rm.uiBarsEditorScreenCamera.gameObject, "canvasSettings").gameObject;
			rm.uiBarsEditorScreenCamera.enabled = false; // on in the editor
			rm.bgColorButtons = new[] { new Color(0.51f, 0.78f, 0.77f), Color.white, new Color(1f, 0.85f, 0.4f), new Color(0.25f, 0.25f, 0.3f) }.Select((c, i) =>
			{
				UIButton b = Child<UIButton>(canvasSettings, "backgroundColour" + i);
				Child<UISprite>(b.gameObject, "selected");
				Child<UISprite>(b.gameObject, "color").color = c;
				b.gameObject.AddComponent<SetColourByThreshold>();
				EventDelegate.Add(b.onClick, () => dm.BackgroundColorButtonPressed(b));
				return b;
			}).ToArray();
			rm.backgroundCustomColorPicker.isShapeColorPicker = false;
			rm.backgroundCustomColorPicker.transform.SetParent(rm.backgroundCustomColorPanel.transform, false);
			Hide(rm.backgroundCustomColorPanel);
			UIInput baseWidth = Child<UIInput>(canvasSettings, "baseWidthInput"), baseDepth = Child<UIInput>(canvasSettings, "baseDepthInput");
			foreach (UIInput input in new[] { baseWidth, baseDepth }) EventDelegate.Add(input.onSubmit, () => dm.SetBaseSize(baseWidth, baseDepth));
			// The competition zone and entry page hold their widgets (fields zone_… and entry_…); the age groups to pick from.
			foreach (FieldInfo f in typeof(ReferenceManagerStart).GetFields().Where(f => f.Name.StartsWith("zone_") || f.Name.StartsWith("entry_")))
				(f.GetValue(rm) is GameObject g ? g.transform : ((Component)f.GetValue(rm)).transform).SetParent((f.Name.StartsWith("zone_") ? rm.zonePanel : rm.entryPanel).transform, false);
			foreach (Component c in new Component[] { rm.daysLabel, rm.hoursLabel, rm.minutesLabel, rm.secondsLabel }) c.transform.SetParent(rm.zonePanel.transform, false);
			rm.currentUserSubmission.transform.SetParent(rm.zone_existingEntryPanel.transform, false);
			foreach (Component c in new Component[] { rm.tokenPanelHeaderLabel, rm.tokenPanelMessageLabel, rm.pigObjectText, rm.rewardCancelButton }) // a token award
				c.transform.SetParent(rm.tokenAwardPanel.transform, false);
			rm.entry_ageRangePopup.items.AddRange(new[] { "7-10", "11-14", "15-18" });
			Child<UILabel>(rm.descriptionPanel_likeButton.gameObject, "Label"); // an entry's like button says like or unlike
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
			Button(Child<Transform>(rm.tutorialPromptObject, "closeButton").gameObject, dm.CloseTutorialPrompt); // a new user's tutorial prompt holds the button that closes it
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
			Hide(rm.zonePanel, rm.entryPanel, rm.tokenAwardPanel, s.Get<HelpManager>().currentMoviePanel, sp.plusOne, s.Get<MeshImporter>().uploadProgressObject, rm.competitionDescriptionPanel, s.Get<MeshImporter>().panel, s.Get<ShapeExplorer>().rootObject,
				s.Get<ShapeCapture>().rootPanel, s.Get<ChallengeManager>().galleryRootObject, s.Get<LevelUpStinger>().rootObject, rm.tutorialPromptObject,
				sp.categoryRootPanel, s.Get<VoxelPanelManager>().categoryRootPanel, dm.UIPanel3D, dm.UIPanelGears, dm.UIPanelVoxel, dm.UIPanelDoodler,
				s.Get<CompleteStepsHandler>().completeMasterPanel, s.Get<CompleteStepsHandler>().standardRewardPanel, dm.endGroupButton.gameObject, rm.bendShapePanel);
			dm.UIPanelGears.transform.SetParent(dm.UIPanel3D.transform, false);
			dm.UIPanelGears.SetActive(true);
			s.Wake();
		}

		static void BuildEditor()
		{
			Scene s = new Scene(typeof(ShapeManager), typeof(ReferenceManagerEditor), typeof(World), typeof(PerfManager), typeof(ProductCreator), typeof(GearsManager), typeof(Controller), typeof(DimensionsManager));
			s.Add<World>(typeof(ModifyTerrain));
			// The selected shape's manipulation buttons are made from icon prefabs: a button with a background and an icon.
			ShapeManager sm = s.Get<ShapeManager>();
			foreach (FieldInfo f in typeof(ShapeManager).GetFields().Where(f => f.Name.EndsWith("Icon") && f.Name != "saveIcon" && f.FieldType == typeof(GameObject)))
			{
				GameObject icon = Prefab("Prefabs/" + f.Name, typeof(UIButtonSelectable), typeof(BoxCollider));
				icon.GetComponent<BoxCollider>().size = new Vector3(22.5f, 22.5f, 1f); // as drawn: ShapeManager makes it about 30 pixels, half its 45-unit step
				Child<UISprite>(icon, "Background");
				Child<UISprite>(icon, "Icon");
				f.SetValue(sm, icon);
			}
			sm.rotationHandlePrefab = RotationHandles("Prefabs/RotationHandles", "ManipulationControls");
			// A Toy Designer shape's attachment point (made for each, on the shapes layer): a box to pick it, its pulsing visual.
			sm.attachmentPointPrefab = Prefab("Prefabs/AttachmentPoint", typeof(BoxCollider));
			Child<MeshRenderer>(sm.attachmentPointPrefab, "AttachmentVisual").gameObject.AddComponent<TweenColor>();
			// The blocker's particle bursts (a removed block; a miss, with its ground shards) and the magnifier held under the pointer.
			ModifyTerrain mt = s.Get<ModifyTerrain>();
			mt.destroyParticlePrefab = Prefab("Prefabs/destroyParticle", typeof(ParticleSystem));
			mt.subtractMissParticlePrefab = Prefab("Prefabs/subtractMissParticle", typeof(ParticleSystem));
			Child<ParticleSystem>(mt.subtractMissParticlePrefab, "ShatteredGround");
			mt.magnifyPreviewObj = Prefab("Prefabs/magnifyPreview");
			Child<MeshRenderer>(mt.magnifyPreviewObj, "preview");
			// The measurements shown on a selected shape: a typed-in size with its label, its tween, and the widget that sees it squashed.
			DimensionsManager dims = s.Get<DimensionsManager>();
			dims.prefab = Prefab("Prefabs/DimensionLabel", typeof(TweenTransform));
			Child<UIWidget>(dims.prefab, "SquashDetection").gameObject.AddComponent<TriggerOnSizeThreshold>();
			Child<UILabel>(Child<UIInput>(dims.prefab, "size").gameObject, "label");
			s.Fill();
			s.Drop<ShapeManager>(typeof(ShapeManager).GetFields().Where(f => f.Name.StartsWith("_") && f.FieldType == typeof(GameObject)).Select(f => f.Name).ToArray()); // made at run time
			s.Drop<ShapeManager>("rotationHandles"); // made from their prefab where they are shown
			s.Get<ReferenceManagerEditor>().baseObject.AddComponent<MeshRenderer>();
			EventDelegate.Add(UserSettings.Instance.qualityPopupList.onChange, s.Get<PerfManager>().QualityManuallyChanged); // the settings' quality list
			s.Drop<ShapeManager>("wheelsColorPicker", "trucksColorPicker", "wheelsColorButton", "trucksColorButton"); // the deck variant's (the first scene's, set on Awake)
			sm.layersGrid.AddComponent<UIGrid>(); // the layer list; the deck variant's button per shape shows the shape's thumbnail
			sm.layersButton2 = Prefab("Prefabs/LayerButton", typeof(LayerButton));
			sm.layersButton2.GetComponent<LayerButton>().layerThumbnailShapes = new[] { Child<MeshRenderer>(sm.layersButton2, "thumbnail").gameObject };
			// The canvas's background: the plane z = 0 that shapes stand on, picked on the shapes' layer.
			BoxCollider ground = Child<BoxCollider>(s.Get<ReferenceManagerEditor>().gameObject, "background");
			ground.gameObject.layer = LayerMask.NameToLayer("Shapes");
			ground.gameObject.tag = "BackGround";
			ground.center = new Vector3(0f, 0f, 0.5f);
			ground.size = new Vector3(2000f, 2000f, 1f);
			// The handles' panel: raycast by the editor on its layer; its scale makes a 45-unit step 6.75 units on the canvas (ShapeManager sizes handles by it).
			sm.panelManipulationControl.layer = LayerMask.NameToLayer("ManipulationControls");
			sm.panelManipulationControl.transform.localScale = Vector3.one * 0.15f;
			(sm.zoomInStep, sm.zoomMin, sm.zoomMax) = (10f, 20f, 60f); // zoom: a ZoomIn click narrows the view 0.75 degrees, from the camera's 60 down to 20
			sm.shouldStackOnOtherShapes = true; // a drawer shape added once its mesh is downloaded stacks on the shapes under it, as one already on the device does
			s.Drop<GearsManager>("poweredGear", "pinStart", "pinEnd", "inProgressRod"); // set while the machine is built
			// The doodler's painter (one, under the doodler's object) draws on its model; its panel's model buttons swap the model.
			ReferenceManagerEditor re = s.Get<ReferenceManagerEditor>();
			s.Drop<ReferenceManagerEditor>("paintCurveMeshComponent");
			re.paintCurveMeshComponent = re.doodlerPainter;
			re.doodlerPainter.transform.SetParent(re.doodlerObject.transform, false);
			// The blocks' volume (40 a side) and its wireframe sit centred on the origin inside the editor's voxel object, in the
			// box that clicks on the blocks hit ("Hitbox", on the shapes layer).
			foreach (PicaVoxel.Volume v in new[] { s.Get<ModifyTerrain>().voxelObject, s.Get<ModifyTerrain>().wireframeVoxelObject })
			{
				v.transform.SetParent(re.voxelObject.transform, false);
				v.transform.localPosition = new Vector3(-20f, -20f, -20f);
			}
			re.hitboxCollider.transform.SetParent(re.voxelObject.transform, false);
			re.hitboxCollider.name = "Hitbox";
			re.hitboxCollider.gameObject.layer = LayerMask.NameToLayer("Shapes");
			re.hitboxCollider.size = new Vector3(40f, 40f, 40f);
			s.Get<ModifyTerrain>().blockSizeIconSizes = new[] { new Vector2(16, 16), new Vector2(24, 24), new Vector2(32, 32), new Vector2(40, 40), new Vector2(48, 48) };
			s.Wake();
		}

		/// <summary>
		/// A design's card: the title and description inputs of the author, the price tag and its yes/no question, the parent
		/// link's labels, the buttons that open the author's profile and the tags screen, and the comments panel with its rows.
		/// </summary>
		static void DesignCard(SelectedGalleryItem sg, DesignManager dm)
		{
			EventManager title = sg.titleLabel.gameObject.AddComponent<EventManager>();
			title.clicktype = EventManager.enuClickType.EnableOrDisableObject;
			title.objectToUse = sg.titleTextbox;
			sg.titleTextbox.SetActive(false);
			EventDelegate.Add(sg.titleTextbox.GetComponent<UIInput>().onSubmit, sg.OnTitleTextboxSubmit);
			EventDelegate.Add(sg.mineDescriptionInput.onSubmit, dm.SubmitSelectedGalleryItemDescription);
			EventDelegate.Add(sg.purchaseDesignCollider.gameObject.AddComponent<UIButton>().onClick, sg.PurchaseDesignButtonPressed);
			dm.curatorSpeechBubble.speechKeys = new[] { "NotForSale", "FreeDesign", "PurchaseQuestion", "NotEnoughTokens", "SuccessfulPurchase" }
				.Select(c => new SpeechKey { category = c, keys = new[] { "Curator" + c } }).ToArray(); // what the curator says (localisation keys)
			EventDelegate.Add(Child<UIButton>(sg.yesNoPanel, "buttonYes").onClick, sg.YesButtonPressed);
			EventDelegate.Add(Child<UIButton>(sg.yesNoPanel, "buttonNo").onClick, sg.NoButtonPressed);
			sg.yesNoPanel.SetActive(false);
			sg.parentTitleLabel.transform.SetParent(sg.existingParent.transform, false);
			sg.parentAuthorLabel.transform.SetParent(sg.existingParent.transform, false);
			sg.existingParent.transform.SetParent(sg.parentInfo.transform, false);

			GameObject profile = Prefab("Popups/UserPopup", typeof(UIPanel), typeof(UserPopup));
			Button(profile, "buttonFollow", EventManager.enuClickType.FollowOrUnfollowUser, null);
			Child<PopupButton>(profile, "buttonClose").message = "ClosePopup";
			Button(sg.gameObject, "Button (Author)", EventManager.enuClickType.ShowUserPopup, profile);
			// The tags screen hides the card while it is open: its OK and cancel buttons show the card again and close the screen.
			GameObject tagsScreen = Prefab("Popups/ScreenTagsNew", typeof(UIPanel));
			Child<UIInput>(tagsScreen, "tagInput").gameObject.AddComponent<SL_NGUIInput>();
			Button(tagsScreen, "Button (AddTag)", EventManager.enuClickType.AddNewTag, Child<TagsFlow>(tagsScreen, "tags").gameObject);
			foreach (string b in new[] { "Button (OKTags)", "Button (CancelTags)" }) Button(tagsScreen, b, EventManager.enuClickType.ClosePopup, tagsScreen);
			Button(sg.gameObject, "Button (Tags)", EventManager.enuClickType.ShowPopupScreen, tagsScreen);
			Button(sg.gameObject, "Button (Tags)", EventManager.enuClickType.EnableOrDisableObject, sg.gameObject);

			// The comments panel (made when first opened): a scroll view of comment rows (replies in each row's reply section),
			// its add and close buttons.
			foreach (GameObject blank in new[] { sg.commentsPanel, sg.commentList.gameObject, sg.commentsPanelPrefab, sg.dynamicCommentPrefab }) UnityEngine.Object.DestroyImmediate(blank);
			sg.commentsPanel = null;
			sg.commentList = null;
			sg.commentsPanelPrefab = Prefab("Prefabs/CommentsPanel");
			GameObject background = Child<UIWidget>(sg.commentsPanelPrefab, "PanelBackground").gameObject;
			UIScrollView scroll = Child<UIScrollView>(background, "CommentsDragPanel");
			scroll.gameObject.AddComponent<UIPanel>();
			CommentList list = Child<CommentList>(scroll.gameObject, "table");
			list.container = list.gameObject.AddComponent<UITable>();
			list.draggablePanel = scroll;
			list.endLoadingIndicatorAnchor = Child<Transform>(background, "endLoadingIndicator");
			list.endLoadingIndicatorAnchor.gameObject.SetActive(false);
			list.commentPrefab = CommentRow("Prefabs/Comment");
			list.replyPrefab = CommentRow("Prefabs/Reply");
			Button(background, "Button (AddComment)", EventManager.enuClickType.AddComment, null).AddComponent<UIButtonSelectable>();
			Child<UIButtonSelectable>(background, "Button (Close)");
			sg.dynamicCommentPrefab = Prefab("Prefabs/NewComment", typeof(Comment));
			sg.dynamicCommentPrefab.GetComponent<Comment>().commentInput.gameObject.AddComponent<SL_NGUIInput>();
			Child<UITexture>(sg.dynamicCommentPrefab, "Sprite (UserPicture)");
			Button(sg.dynamicCommentPrefab, "Button (Cancel)", EventManager.enuClickType.CancelComment, null);
		}

		/// <summary>
		/// The gallery's search box (Return searches), its sort and scope buttons (each a group: picking one lets go of the others;
		/// a scope button's name is its scope) and its module filter (a popup list of the modules).
		/// </summary>
		static void GalleryControls(DesignManager dm, Search search)
		{
			EventDelegate.Add(search.input.onSubmit, search.OnInputSubmit);
			search.nLimit = 16; // the first page fills the gallery's cells; later pages come a row at a time
			dm.buttonWorld.name = "World";
			dm.buttonSchool.name = "School";
			dm.buttonClass.name = "Class";
			foreach ((UIButtonSelectable b, GameObject group) in new[] { (dm.buttonHot, dm.searchSortOptions), (dm.buttonTop, dm.searchSortOptions),
				(dm.buttonNewest, dm.searchSortOptions), (dm.buttonWorld, dm.searchScopeOptions), (dm.buttonSchool, dm.searchScopeOptions), (dm.buttonClass, dm.searchScopeOptions) })
			{
				b.transform.SetParent(group.transform, false);
				b.selectableButtonRoot = group.transform;
				EventDelegate.Add(b.onClickWhenSelecting, () => search.OnSortButtonClicked(b));
			}
			dm.buttonHot.isSelected = dm.buttonWorld.isSelected = true;
			UIPopupList modules = Child<UIPopupList>(dm.galleryRoot, "moduleFilter");
			modules.items.AddRange(new[] { "All", "Shaper", "Doodler", "Character", "Blocker", "Hero", "Toy Designer", "Gears" });
			modules.value = "All";
			EventDelegate.Add(modules.onChange, () => dm.FilterGalleryByModule(modules.items.IndexOf(modules.value) is int i && i > 0 ? i : -1));
		}

		/// <summary>A comment row: its text is an input (its author edits it there), like and dislike, delete, reply, and a table of replies.</summary>
		static GameObject CommentRow(string path)
		{
			GameObject row = Prefab(path, typeof(Comment));
			Comment c = row.GetComponent<Comment>();
			c.commentInput.gameObject.AddComponent<SL_NGUIInput>();
			c.commentInput.gameObject.AddComponent<BoxCollider>();
			c.likeButton.name = "Button (Like)";
			c.likeButton.gameObject.AddComponent<EventManager>().clicktype = EventManager.enuClickType.RateOrUnrateComment;
			Button(row, "Button (Dislike)", EventManager.enuClickType.RateOrUnrateComment, null);
			EventManager reply = c.replyButton.AddComponent<EventManager>();
			reply.clicktype = EventManager.enuClickType.AddComment;
			reply.objectToUse = row;
			c.replySection.AddComponent<UITable>();
			c.deleteButton.SetActive(false);
			return row;
		}

		/// <summary>A button under parent that clicks as the click type, on objectToUse.</summary>
		static GameObject Button(GameObject parent, string name, EventManager.enuClickType type, GameObject objectToUse)
		{
			Transform t = parent.transform.Find(name);
			GameObject go = t != null ? t.gameObject : Child<Transform>(parent, name).gameObject;
			EventManager em = go.AddComponent<EventManager>();
			em.clicktype = type;
			em.objectToUse = objectToUse;
			return go;
		}

		/// <summary>What a scene object of the first type carries besides: UI cameras raycast for NGUI, clickables have colliders.</summary>
		static readonly (Type, Type)[] Companions =
		{
			(typeof(Camera), typeof(UICamera)), (typeof(UIButton), typeof(BoxCollider)), (typeof(UIButton), typeof(UISprite)), (typeof(UIButtonSelectable), typeof(BoxCollider)),
			(typeof(ColorPicker), typeof(BoxCollider)), (typeof(ViewShape), typeof(MeshFilter)), (typeof(UIInput), typeof(SL_NGUIInput)), (typeof(UIInput), typeof(BoxCollider)),
			(typeof(UIScrollView), typeof(UIPanel)),
		};

		/// <summary>
		/// A scene being built: one root object per manager, inactive while it is set up. The managers are added in order, given
		/// their inspector values, linked to each other and filled with blank scene objects, then woken in order (Awake/OnEnable).
		/// </summary>
		sealed class Scene
		{
			readonly List<Component> managers = new List<Component>();

			/// <summary>The managers whose objects the game's code knows by name (DesignManager.RetryLoadingDesign).</summary>
			static readonly Dictionary<Type, string> ObjectNames = new Dictionary<Type, string>
			{
				[typeof(ChallengeManager)] = "challenge_manager", [typeof(Competition)] = "competition_manager", [typeof(UserSettings)] = "User Settings",
			};

			public Scene(params Type[] types)
			{
				foreach (Type t in types)
				{
					GameObject go = new GameObject(ObjectNames.TryGetValue(t, out string name) ? name : t.Name);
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

		/// <summary>The shape explorer ("shop"): its panels in its root panel, a shown card's info under the card, its buttons wired; the shaper panel opens it.</summary>
		static void Shop(ShapeExplorer se, GameObject shaperPanel)
		{
			foreach (Transform t in se.transform.Cast<Transform>().Where(t => t.gameObject != se.rootObject).ToList()) t.SetParent(se.rootObject.transform, false);
			Under(Child<Transform>(se.rootObject, "sortButtons").gameObject, se.shaperButton.gameObject, se.blockerButton.gameObject, se.heroButton.gameObject, se.luckyDipButton.gameObject);
			Under(se.packsPanel, se.packsGrid.gameObject, se.packsLoadingIndicator);
			Under(se.cardsPanel, se.cardsGrid.gameObject, se.selectedPackObject, se.packInfoPanelObject, se.displayCardPanel, se.cardsLoadingIndicator, se.searchResultsLabel.gameObject, se.noResultsLabelObject);
			Under(se.displayCardPanel, se.displayCard.gameObject, se.buyCardButton, se.addToDesignButton, se.shapeInfoPanelObject);
			se.shapeInfoPanelObject.SetActive(false); // a shown card's info takes the pack's place until the card is closed
			Under(se.shapeInfoPanelObject, se.shapeInfoCard.gameObject, se.shapeInfoUnlockButton, se.shapeInfoEditObject, se.rightPanelTitle.gameObject, se.attributionLabel.gameObject);
			Under(se.packInfoPanelObject, se.packInfoTitleLabel.gameObject, se.packInfoDescription.gameObject, se.packInfoCostLabel.gameObject, se.packInfoUnlockButton);
			Under(se.luckyDipPanel, se.luckyDipMachine, se.outOfOrderSign, se.luckyDipRewardPanel);
			Under(se.luckyDipRewardPanel, se.luckyDipRewardCard.gameObject);
			foreach (UIButtonSelectable b in new[] { se.shaperButton, se.blockerButton, se.heroButton, se.luckyDipButton })
			{
				b.selectableButtonRoot = b.transform.parent;
				EventDelegate.Add(b.onClickWhenSelecting, () => se.SortButtonSelected(b));
			}
			Button(se.buyCardButton, se.UnlockCard);
			Button(se.shapeInfoUnlockButton, se.UnlockShapeOrPack);
			Button(se.packInfoUnlockButton, se.UnlockShapeOrPack);
			Button(se.addToDesignButton, se.AddToDesignButtonPressed);
			Button(se.luckyDipMachine, se.UseLuckyDip);
			Button(se.shapeInfoEditObject, se.EditMeshInfo);
			Button(se.attributionLabel.gameObject, se.AttributionLinkClicked);
			Button(Child<Transform>(se.luckyDipRewardPanel, "collectButton").gameObject, se.CollectReward);
			Button(Child<Transform>(se.displayCardPanel, "closeCardButton").gameObject, () => { se.HideDisplayCard(); ShopCard.ShowInfo(false); });
			Button(Child<Transform>(se.rootObject, "closeButton").gameObject, se.CloseButtonPressed);
			Button(Child<Transform>(se.rootObject, "importButton").gameObject, se.ImportStlButtonPressed);
			Button(Child<Transform>(shaperPanel, "shopButton").gameObject, () => se.OpenButtonClicked());
			EventDelegate.Add(se.searchInput.onSubmit, () => se.SearchForShapes(se.searchInput.value));
			EventDelegate.Add(se.rightPanelTitle.onSubmit, se.UpdateMeshInfo);
			Hide(se.cardsPanel, se.displayCardPanel, se.luckyDipPanel, se.luckyDipRewardPanel, se.outOfOrderSign, se.flashInsufficientTokensObject,
				se.packsLoadingIndicator, se.cardsLoadingIndicator, se.noResultsLabelObject, se.searchResultsLabel.gameObject);
		}

		/// <summary>
		/// The deck variant's buy button (on the shaper panel) opens the order options: the deck width and shipping lists, a basic or
		/// complete deck (radio toggles; a complete deck shows the trucks and wheels lists), the total price and a close button.
		/// </summary>
		static void OrderOptions(GameObject panel)
		{
			GameObject popup = Prefab("Popups/BuyOptions", typeof(UIPanel), typeof(BuyOptions));
			BuyOptions bo = popup.GetComponent<BuyOptions>();
			foreach ((Component c, string handler) in new (Component, string)[] { (bo.listWidths, "OnDeckWidthChange"), (bo.listShipment, "OnShipmentLocationChange"),
				(bo.listTrucks, "OnTrucksChange"), (bo.listWheels, "OnWheelsChange"), (bo.basicDeck, "OnDeckOptionChanged"), (bo.completeDeck, "OnDeckOptionChanged") })
				c.gameObject.AddComponent<PopupChange>().message = handler;
			Under(bo.additionalOptions, bo.listTrucks.gameObject, bo.listWheels.gameObject, bo.spriteListTruck.gameObject, bo.spriteListWheel.gameObject);
			bo.additionalOptions.SetActive(false);
			bo.basicDeck.group = bo.completeDeck.group = 1;
			bo.basicDeck.startsActive = true;
			Button(popup, "Button (Close)", EventManager.enuClickType.ClosePopup, popup);
			Button(panel, "Button (Buy)", EventManager.enuClickType.ShowPopupScreen, popup).AddComponent<UIButtonSelectable>();
		}

		/// <summary>What a popup's list or toggle is wired to in the scene: a change sends the message with its value up to the popup.</summary>
		public sealed class PopupChange : MonoBehaviour
		{
			public string message;

			void Awake()
			{
				if (GetComponent<UIPopupList>() is UIPopupList list) EventDelegate.Add(list.onChange, () => SendMessageUpwards(message, list.value));
				else EventDelegate.Add(GetComponent<UIToggle>().onChange, () => SendMessageUpwards(message, UIToggle.current.value));
			}
		}

		/// <summary>The rotation handles (on a shape in rotate mode, on the bone being posed, on an imported mesh in the wizard's turn step):
		/// four knobs before it, facing the camera, picked on the given layer.</summary>
		static GameObject RotationHandles(string path, string layer)
		{
			GameObject prefab = Prefab(path);
			foreach ((string name, Vector3 at) in new[] { ("rotate_x", Vector3.up), ("rotate_y", Vector3.right), ("rotate_z", Vector3.left), ("rotate_free", Vector3.down) })
			{
				BoxCollider handle = Child<BoxCollider>(prefab, name);
				handle.gameObject.layer = LayerMask.NameToLayer(layer);
				handle.transform.localPosition = at * 8f + Vector3.back * 10f;
				handle.size = Vector3.one * 4f;
			}
			return prefab;
		}

		/// <summary>The mesh importer's wizard: five tabs (scale, rotate, title, cost, licence) with their panels, its buttons and sliders wired.</summary>
		static void Importer(MeshImporter mi)
		{
			string[] stages = { "Scale", "Rotate", "Details", "Cost", "Licence" };
			GameObject tabs = Child<Transform>(mi.panel, "tabs").gameObject;
			mi.tabButtons = stages.Select(n => Child<UIButtonSelectable>(tabs, "tab" + n)).ToArray();
			Array.ForEach(mi.tabButtons, b => b.selectableButtonRoot = tabs.transform);
			mi.stagePanels = stages.Select(n => Child<Transform>(mi.panel, "stage" + n).gameObject).ToArray();
			for (int i = 0; i < stages.Length; i++) Child<UILabel>(mi.stagePanels[i], "title").text = stages[i]; // each stage's heading
			Under(mi.panel, mi.okayButtonObject, mi.loadingProgressObject, mi.platform);
			Under(mi.uploadProgressObject, mi.uploadProgressLabel.gameObject, mi.uploadProgressBar.gameObject);
			Under(mi.stagePanels[0], mi.scaleSlider.gameObject, mi.hasBeenScaledLabelObject);
			Under(mi.stagePanels[1], mi.snapRotationLabel.gameObject);
			Under(mi.stagePanels[2], mi.meshTitleInput.gameObject, mi.descriptionInput.gameObject, mi.authorLabel.gameObject);
			Under(mi.stagePanels[3], mi.costSlider.gameObject, mi.selectedTokenCostLabel.gameObject);
			Under(mi.stagePanels[4], mi.licensePanelQuestion, mi.licensePanelMine, mi.licensePanelNotMine);
			Under(mi.licensePanelMine, mi.licenseToggle.gameObject, mi.licenseErrorObject);
			Under(mi.licensePanelNotMine, mi.licenseUrlInput.gameObject, mi.urlErrorObject);
			Button(mi.okayButtonObject, mi.NextButtonPressed);
			Button(Child<Transform>(mi.licensePanelQuestion, "yesButton").gameObject, () => mi.OnYesOrNoLicenseButtonPressed("yes"));
			Button(Child<Transform>(mi.licensePanelQuestion, "noButton").gameObject, () => mi.OnYesOrNoLicenseButtonPressed("no"));
			Button(Child<Transform>(mi.stagePanels[1], "resetRotationButton").gameObject, mi.ResetRotation);
			Button(Child<Transform>(mi.stagePanels[1], "snapButton").gameObject, mi.SnapToPlatform);
			Button(Child<Transform>(mi.panel, "closeButton").gameObject, mi.CloseMeshImporter);
			Button(Child<Transform>(mi.uploadProgressObject, "cancelButton").gameObject, mi.CancelSTLUpload);
			EventDelegate.Add(mi.scaleSlider.onChange, () => mi.ScaleSliderMoved(mi.scaleSlider));
			EventDelegate.Add(mi.costSlider.onChange, () => mi.CostSliderMoved(mi.costSlider));
			mi.modelCamera.gameObject.AddComponent<UIViewport>();
			// The model camera looks at the mesh (shown at the origin, at 1/100 of its size) as the shaper's camera looks at its base, and orbits it.
			mi.modelCamera.transform.rotation = Quaternion.Euler(330f, 0f, 0f);
			mi.modelCamera.transform.position = mi.modelCamera.transform.rotation * Vector3.back;
			CameraOrbit orbit = mi.modelCamera.gameObject.AddComponent<CameraOrbit>();
			(orbit.target, orbit.distance) = (mi.targetTransform, 1f);
			mi.rotationHandlesPrefab = RotationHandles("Prefabs/ImportRotationHandles", "ImportedMeshManipulation"); // the turn step's handles on the mesh
			mi.shadowCamera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
			foreach (GameObject error in new[] { mi.licenseErrorObject, mi.urlErrorObject })
			{
				error.AddComponent<UISprite>();
				error.AddComponent<TweenColor>();
			}
			Hide(mi.uploadProgressObject, mi.loadingProgressObject, mi.licenseErrorObject, mi.urlErrorObject, mi.snapRotationLabel.gameObject);
		}

		/// <summary>A shop card: a click shows it large with its info in place of the pack's.</summary>
		public sealed class ShopCard : MonoBehaviour
		{
			void OnClick()
			{
				ShapeExplorer.Instance.SelectShape(null, GetComponent<Card>().dataModelMesh.uniqueID);
				ShowInfo(true);
			}

			public static void ShowInfo(bool shape)
			{
				ShapeExplorer.Instance.shapeInfoPanelObject.SetActive(shape);
				ShapeExplorer.Instance.packInfoPanelObject.SetActive(!shape);
			}
		}

		static void Under(GameObject parent, params GameObject[] children) => Array.ForEach(children, c => c.transform.SetParent(parent.transform, false));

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
				sp.toggle.gameObject.SetActive(false); // shown when a popup asks for it
				sp.linkLabel.gameObject.AddComponent<BoxCollider>(); // the incorrect-password popup's link, sized to its text: its click goes to the popup (OnClick)
				UIForwardEvents link = sp.linkLabel.gameObject.AddComponent<UIForwardEvents>();
				link.target = go;
				link.onClick = true;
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

		/// <summary>A module button of the module selection popup: its onClick calls the popup's SelectModule with its module.</summary>
		public sealed class ModuleButton : MonoBehaviour
		{
			public EnuDesignType module;

			void OnClick() => GetComponentInParent<SimplePopup>().SelectModule(module);
		}

		/// <summary>What the text panel's input field is wired to in the scene: a changed text goes to OnTextChanged.</summary>
		public sealed class TextChanged : MonoBehaviour
		{
			string last = "";

			void Update()
			{
				TextPanelState tp = GetComponent<TextPanelState>();
				if (tp.inputField.text == last) return;
				last = tp.inputField.text;
				tp.OnTextChanged();
			}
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
