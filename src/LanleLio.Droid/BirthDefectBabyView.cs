/*
 * Shows a newborn figure, front or back, with outlined tappable regions, and turns a tap into the
 * next step of recording an observation. OnCreateView measures the figure and scales the
 * fractional boxes in setRects to pixel rects, then draws them. OnTouch handles three views: the
 * arrow flips frontMode and redraws, the link selects BodyPart.Other, and a tap on the figure is
 * mapped back to image coordinates and hit-tested against the regions. A chosen region goes
 * straight to goToNextStage when the contributor is valid; otherwise goToNextStage is handed to a
 * ModalPinFragment as its callback. Drawing composites a transparent outline layer over a master
 * bitmap holding the figure.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Newtonsoft.Json;

namespace LanleLio.Droid
{
	public class BirthDefectBabyView : AndroidX.Fragment.App.Fragment, View.IOnTouchListener
	{
		/// <summary>
		/// Bitmap shown by mNewBornFigure. It is created once at imgWidth by imgHeight and reused
		/// on every redraw; canvasMaster draws into it.
		/// </summary>
		Bitmap bitmapMaster;
		Canvas canvasMaster;
		/// <summary>
		/// Transparent layer for the region outlines. It is cleared and redrawn on each refresh,
		/// then copied onto bitmapMaster by finalizeDrawing.
		/// </summary>
		Bitmap bitmapDrawingPane;
		Canvas canvasDrawingPane;

		ImageView mNewBornFigure;
		ImageView mImageDrawingPane;
		ImageView mSwitchBackImage;
		TextView mOtherOtherBabyLink;

		/// <summary>
		/// Region rects in pixel coordinates of the measured image, filled by setRects. Regions
		/// from here to genitourinary are drawn and hit-tested only in front mode.
		/// </summary>
		CGRect headRect;
		CGRect rightArm;
		CGRect leftArm;
		CGRect leftEarAndEye;
		CGRect rightEarAndEye;
		CGRect noseAndMouth;
		CGRect chest;
		CGRect abdomen;
		CGRect rightLeg;
		CGRect leftLeg;
		CGRect genitourinary;

		/// <summary>
		/// Back-view regions, drawn and hit-tested only when frontMode is false.
		/// </summary>
		CGRect anus;
		CGRect neckAndBack;

		/// <summary>
		/// Bundle key under which NewInstance stores the back-stack id that OnCreate reads back.
		/// </summary>
		public static readonly String NAVIGATIONID = "navigationid";

		/// <summary>
		/// Writes the id to both the fragment arguments and GlobalClass.CurrentCase, so CurrentCase
		/// must be non-null here or the assignment throws.
		/// </summary>
		public static BirthDefectBabyView NewInstance(int navIdToPopback)
			{
				var babyView = new BirthDefectBabyView();
				var args = new Bundle();
				args.PutInt(NAVIGATIONID, navIdToPopback);
				GlobalClass.CurrentCase.NavigationBackStackId = navIdToPopback;
				babyView.Arguments = args;

				return babyView;
			} 

		/// <summary>
		/// frontMode picks both the image and the set of regions. currentAnatomyFeature keeps the
		/// last selection, because goToNextStage may run later from the PIN dialog callback and
		/// reads it then.
		/// </summary>
		bool frontMode = true;
		AnatomyFeature currentAnatomyFeature = new AnatomyFeature();
		String lastTouched = "";
		/// <summary>
		/// Measured image size. It sizes both bitmaps and scales every region, so it must be set
		/// before setRects runs.
		/// </summary>
		int imgWidth;
		int imgHeight;
		bool done;
		int navigationIdToPopBackTo;

		/// <summary>
		/// Each call passes left, top, right, bottom as fractions of the image. For example, with
		/// imgWidth 1000 the head spans x 283.188 to 713.5103, giving a width of 430.3223.
		/// </summary>
		private void setRects()
		{
			headRect = boundingBoxToScreen(0.283188d,0.01536773d,0.7135103d,0.1317234d);
			rightArm = boundingBoxToScreen(0.01905162d,0.201427d,0.2336624d,0.4385291d);
			leftArm = boundingBoxToScreen(0.7432256d,0.1706915d,0.9633393d,0.4176729d);
			rightEarAndEye = boundingBoxToScreen(0.2504504d,0.1504623d,0.4468468d,0.2125189d);
			leftEarAndEye = boundingBoxToScreen(0.567576d,0.1504623d,0.7207207d,0.2125189d);
			noseAndMouth = boundingBoxToScreen(0.4387387d,0.2233078d,0.5704364d,0.2821076d);
			chest = boundingBoxToScreen(0.362429d,0.32382d,0.6595824d,0.4116356d);
			abdomen = boundingBoxToScreen(0.3591273d,0.4451153d,0.6595824d,0.5345774d);
			rightLeg = boundingBoxToScreen(0.07408004d,0.6031833d,0.4306642d,0.9302964d);
			leftLeg = boundingBoxToScreen(0.6749904d,0.6196488d,0.9347246d,0.9725576d);
			genitourinary = boundingBoxToScreen(0.4416699d,0.6004391d,0.6441745d,0.7173436d);
			anus = boundingBoxToScreen(0.3128087d,0.5615385d,0.6299328d,0.732967d);
			neckAndBack = boundingBoxToScreen(0.2995951d,0.2472527d,0.6605879d,0.532967d);
		}

		/// <summary>
		/// Keeps the navigation id so goToNextStage can hand it on to
		/// PathwayCollectionViewFragment.
		/// </summary>
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Bundle args = Arguments;
			if (args != null)
			{
				navigationIdToPopBackTo = args.GetInt(NAVIGATIONID);
			}
		}
			
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			var v = inflater.Inflate(Resource.Layout.birthdefect_baby_view, container, false);

			((MainTabActivity)Activity).Title = Resources.GetText(Resource.String.TabBarDefect);
			mNewBornFigure = v.FindViewById<ImageView>(Resource.Id.newBornFigure);
			mNewBornFigure.SetOnTouchListener(this);
			mSwitchBackImage = v.FindViewById<ImageView>(Resource.Id.doRotateImage);
			mSwitchBackImage.SetOnTouchListener(this);

			mOtherOtherBabyLink = v.FindViewById<TextView>(Resource.Id.otherOtherBabyLink);
			mOtherOtherBabyLink.SetOnTouchListener(this);  

			if (frontMode)
			{
				mSwitchBackImage.SetImageResource(Resource.Drawable.arrowreverse);
				mNewBornFigure.SetImageResource(Resource.Drawable.newborn_front);
			}
			else 
			{
				mSwitchBackImage.SetImageResource(Resource.Drawable.arrow);
				mNewBornFigure.SetImageResource(Resource.Drawable.newborn_back);
			}
			mImageDrawingPane = v.FindViewById<ImageView>(Resource.Id.imageDrawingPane);
			// Measures the figure before layout so MeasuredWidth and MeasuredHeight are available
			// now. The order measure, then setRects, then drawing is required, since rects and
			// bitmaps both depend on this size.
			mNewBornFigure.Measure(-2, -2);
			imgWidth = mNewBornFigure.MeasuredWidth;
			imgHeight = mNewBornFigure.MeasuredHeight;
			setRects();
			// First draw against the current selection, which starts as a fresh AnatomyFeature.
			addUnhighlightedRectsForMode(currentAnatomyFeature);
			return v;
		}

		/// <summary>
		/// Acts only on Down events but returns true for every event, so the touch stream is always
		/// consumed.
		/// </summary>
		public bool OnTouch(View v, MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down)
			{
				if (v == mSwitchBackImage)
				{
					// Flipping keeps currentAnatomyFeature, so the redraw still highlights the
					// previous selection if that region exists on the new side.
					frontMode = !frontMode;
					if (frontMode)
					{
						mSwitchBackImage.SetImageResource(Resource.Drawable.arrowreverse);
						mNewBornFigure.SetImageResource(Resource.Drawable.newborn_front);
					}
					else 
					{
						mSwitchBackImage.SetImageResource(Resource.Drawable.arrow);
						mNewBornFigure.SetImageResource(Resource.Drawable.newborn_back);
					}
					addUnhighlightedRectsForMode(currentAnatomyFeature);
				}
				else if (v == mOtherOtherBabyLink)
				{
					// The link bypasses hit-testing and always selects BodyPart.Other.
					currentAnatomyFeature = new AnatomyFeature();
					currentAnatomyFeature.BodyPart = BodyPart.Other;

					if (GlobalClass.IsCurrentContributorValid)
					{
						goToNextStage (null);
					}
					else 
					{
						// Removes any fragment already tagged "dialog" in the same transaction
						// before showing the PIN dialog under that tag.
						var ft = FragmentManager.BeginTransaction();
						var prev = FragmentManager.FindFragmentByTag("dialog");
						if (prev != null)
						{
							ft.Remove(prev);
						}

						var newFragment = ModalPinFragment.NewInstance();
						newFragment.goToNextStageCallback = goToNextStage;
						newFragment.Show(ft, "dialog");
					}

					addUnhighlightedRectsForMode(currentAnatomyFeature);
					lastTouched = currentAnatomyFeature.Name;
				}
				else 
				{
					// Inverting the image matrix maps the view touch point into bitmap
					// coordinates, where the rects live. For example, if the matrix scales by 2, a
					// touch at view x 200 maps to 100.
					var inverse = new Android.Graphics.Matrix();
					((ImageView)v).ImageMatrix.Invert (inverse);
					float[] touchPoint = { e.GetX(), e.GetY() };
					inverse.MapPoints (touchPoint);

					// Points at zero or below on either axis only clear lastTouched. Points past
					// the image's far edges go on to hit-testing and simply match no region.
					if (touchPoint[0] > 0 && touchPoint[1] > 0) 
					{
						CGPoint loc = new CGPoint(touchPoint[0], touchPoint[1]);

						currentAnatomyFeature = withinBodyPart(loc);	

						// A miss (BodyPart.None) skips navigation but still redraws, which drops
						// any old highlight.
						if (currentAnatomyFeature.BodyPart != BodyPart.None)
						{
							if (GlobalClass.IsCurrentContributorValid)
							{
								goToNextStage (null);
							}
							else 
							{
								var ft = FragmentManager.BeginTransaction();
								var prev = FragmentManager.FindFragmentByTag("dialog");
								if (prev != null)
								{
									ft.Remove(prev);
								}

								var newFragment = ModalPinFragment.NewInstance();
								newFragment.goToNextStageCallback = goToNextStage;
								newFragment.Show(ft, "dialog");
							}
						}
						addUnhighlightedRectsForMode(currentAnatomyFeature);
						lastTouched = currentAnatomyFeature.Name;
					}
					else 
					{
						lastTouched = "";
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Rechecks contributor validity because this can run as the dialog callback. Other
		/// requires AllowRecording and an "IDOther" code from the database before starting
		/// ObservationDetailActivity. Every other part replaces the current fragment with
		/// PathwayCollectionViewFragment on the back stack.
		/// </summary>
		private void goToNextStage(Object obj)
		{
			if (GlobalClass.IsCurrentContributorValid)
			{
				if (currentAnatomyFeature.BodyPart == BodyPart.Other)
				{
					if (!GlobalClass.CurrentContributor.AllowRecording)
					{
				        AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
						alert.SetTitle("User denied access");
						alert.SetMessage("Your institution code does not have access to this feature");
						alert.SetPositiveButton(Resource.String.Close, (senderAlert, args) => {
						});

						Dialog dialog = alert.Create();
						dialog.Show();
						return;
					}
					bool icdCodeValid = false;

					var icdCode = (MainActivity.Database.GetICDCode("IDOther", 1));
					if (icdCode != null)
						icdCodeValid = true;

					if (icdCodeValid)
					{
						var intent = new Intent(Activity, typeof(ObservationDetailActivity));

						// The observation is passed as JSON in the intent extras, together with
						// the serialized current case.
						var observationLogModel = JsonConvert.SerializeObject(new ObservationLog()
						{
							ICDCode = "Other",
							IDCode = "IDOther",
							ParentAnatomyId = (int)BodyPart.Other,
							ObservationTitle = "Other",
						});
						intent.PutExtra(ObservationDetailActivity.OBSERVATIONLOGMODEL, observationLogModel);
						if (GlobalClass.CurrentCase != null &&
						    GlobalClass.IsCurrentContributorValid)
						{
							// Only a case whose CaseGUID is still empty gets the contributor's
							// local GUID stamped on it.
							if (GlobalClass.CurrentCase.CaseGUID == Guid.Empty)
								GlobalClass.CurrentCase.LocalContributorGuid = GlobalClass.CurrentContributor.LocalContributorGUID;
						}

						var caseSerialized = JsonConvert.SerializeObject(GlobalClass.CurrentCase);
						intent.PutExtra(ObservationDetailActivity.CASEMODEL, caseSerialized);
						StartActivity(intent);
					}
					else 
					{
						var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
						alert.SetTitle("ICDCODE");
						alert.SetMessage(Resource.String.NoOtherICD);
						alert.SetPositiveButton(Resource.String.Close, (senderAlert, args) => {
						});

						Dialog dialog = alert.Create();
						dialog.Show();
					}
				}
				else
				{
					AndroidX.Fragment.App.Fragment nextFrag = PathwayCollectionViewFragment.newInstance(currentAnatomyFeature, navigationIdToPopBackTo);

					AndroidX.Fragment.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
					transaction.Replace(Resource.Id.FragmentLocation, nextFrag);
					((MainTabActivity)Activity).birthDefectInstance = nextFrag;
					transaction.AddToBackStack("BirthDefectBaby");
					transaction.Commit();
				}
			}
			else 
			{
				var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
				alert.SetTitle(Resources.GetText(Resource.String.InvalidContributor));
				alert.SetMessage(Resources.GetText(Resource.String.ChooseValidContributor));
				alert.SetPositiveButton("Ok", (senderAlert, args) => {
				});

				Dialog dialog = alert.Create();
				dialog.Show();
			}

		}

		/// <summary>
		/// Redraw sequence: decode the current figure, create the bitmaps on first use, paint the
		/// figure onto the master, clear the outline layer, draw the outlines, composite them, then
		/// dispose the decoded bitmap. The figure is drawn unscaled at 0,0 onto the measured-size
		/// master.
		/// </summary>
		private void addUnhighlightedRectsForMode(AnatomyFeature selectedAnatomy)
		{

			var conf = Bitmap.Config.Argb8888;

			Bitmap newbornImage = null;
			if (frontMode)
			{
				newbornImage = BitmapFactory.DecodeResource(Resources, Resource.Drawable.newborn_front);
			}
			else 
			{
				newbornImage = BitmapFactory.DecodeResource(Resources, Resource.Drawable.newborn_back);
			}

			if (bitmapMaster == null)
			{
				bitmapMaster = Bitmap.CreateBitmap(imgWidth, imgHeight, conf);
			}

			if (canvasMaster == null)
			{
				canvasMaster = new Canvas(bitmapMaster);
			}

			// Repaints the figure over the previous frame before new outlines are laid on top.
			canvasMaster.DrawBitmap(newbornImage, 0, 0, null);

			if (bitmapDrawingPane == null)
			{
				bitmapDrawingPane = Bitmap.CreateBitmap(imgWidth, imgHeight, conf);
				canvasDrawingPane = new Canvas(bitmapDrawingPane);
			}
			// Clear mode wipes the layer to fully transparent, so old outlines do not build up.
			canvasDrawingPane.DrawColor(Android.Graphics.Color.Transparent, PorterDuff.Mode.Clear);

			mNewBornFigure.SetImageBitmap(bitmapMaster);

			if (frontMode)
			{
				addRectToView("Head", headRect, selectedAnatomy.BodyPart == BodyPart.Head);
				// Both arms share BodyPart.UpperLimb, so tapping either highlights both; the legs
				// and the ear-and-eye pairs behave the same way.
				addRectToView("Arm_Right", rightArm, selectedAnatomy.BodyPart == BodyPart.UpperLimb);
				addRectToView("Arm_Left", leftArm, selectedAnatomy.BodyPart == BodyPart.UpperLimb);
				addRectToView("Ear_Left_Eye_Left", leftEarAndEye, selectedAnatomy.BodyPart == BodyPart.EarAndEye);
				addRectToView("Ear_Right_Eye_Right", rightEarAndEye, selectedAnatomy.BodyPart == BodyPart.EarAndEye);
				addRectToView("Nose_And_Mouth", noseAndMouth, selectedAnatomy.BodyPart == BodyPart.NoseAndMouth);
				addRectToView("Thorax", chest, selectedAnatomy.BodyPart == BodyPart.ChestWall);
				addRectToView("Abdomen", abdomen, selectedAnatomy.BodyPart == BodyPart.Abdomen);
				addRectToView("Leg_Right", rightLeg, selectedAnatomy.BodyPart == BodyPart.LowerLimb);
				addRectToView("Leg_Left", leftLeg, selectedAnatomy.BodyPart == BodyPart.LowerLimb);
				addRectToView("Genitourinary", genitourinary, selectedAnatomy.BodyPart == BodyPart.Genitourinay);
			}
			else 
			{
				addRectToView("Anus", anus, selectedAnatomy.BodyPart == BodyPart.Anus);
				addRectToView("NeckAndBack", neckAndBack, selectedAnatomy.BodyPart == BodyPart.NeckAndBack);
			}
			mImageDrawingPane.Invalidate();

			//draw the final result to our original bitmap
			finalizeDrawing();

			newbornImage.Dispose();
		}

		/// <summary>
		/// The name only affects colour. A highlighted region is drawn in ZikaOrange, Genitourinary
		/// and Anus in a darker grey at alpha 70, and all others in a lighter grey at alpha 70,
		/// each as a 3 px outline. The rect is converted from X, Y, Width, Height to left, top,
		/// right, bottom.
		/// </summary>
		private void addRectToView(String name, CGRect rect, bool highlight)
		{
			Paint markerPaint = new Paint();

			markerPaint.SetStyle(Paint.Style.Stroke);
			if (highlight)
				markerPaint.Color = GlobalClass.ZikaOrange;
			else if (name == "Genitourinary" || name == "Anus")
				markerPaint.Color = Android.Graphics.Color.Argb(70, 79, 82, 79);
			else 
				markerPaint.Color = Android.Graphics.Color.Argb(70, 161, 161, 161);
			markerPaint.StrokeWidth = 3;

			canvasDrawingPane.DrawRect((float)rect.X, (float)rect.Y, (float)rect.X + (float)rect.Width, (float)rect.Y + (float)rect.Height, markerPaint);
		}

		private void finalizeDrawing()
		{
			//draw to our original bitmap
			canvasMaster.DrawBitmap(bitmapDrawingPane, 0, 0, null);
		}

		/// <summary>
		/// Checks regions in a fixed order and the first match wins, so if boxes are edited to
		/// overlap, earlier checks take precedence. A miss leaves BodyPart.None; in front mode it
		/// also sets the name to "None".
		/// </summary>
		private AnatomyFeature withinBodyPart(CGPoint touchPoint) 
		{
			AnatomyFeature anatomyFeature = new AnatomyFeature();
			BodyPart bodyPart = BodyPart.None; 

			// Logs the mapped touch coordinates to the console.
			System.Console.WriteLine("touch x " + touchPoint.X.ToString() + "     Y " + touchPoint.Y.ToString());
	
			if (frontMode)
			{
				if (withinBounds(touchPoint, abdomen))
				{
					bodyPart = BodyPart.Abdomen;
					anatomyFeature.BodyPartImageResource = "anatomyfeature/abdomen.jpg";
					anatomyFeature.Name = "Abdomen";
				}
				else if (withinBounds(touchPoint, chest))
				{
					bodyPart = BodyPart.ChestWall;
					anatomyFeature.BodyPartImageResource = "anatomyfeature/chestwall.jpg";
					anatomyFeature.Name = "Chest Wall";
				}
				else if (withinBounds(touchPoint, leftEarAndEye))
				{
					bodyPart = BodyPart.EarAndEye;
					anatomyFeature.BodyPartImageResource = "anatomyfeature/leftear.jpg";
					anatomyFeature.Name = "Eyes and Ears";
				}
				else if (withinBounds(touchPoint, rightEarAndEye))
				{
					bodyPart = BodyPart.EarAndEye;
					anatomyFeature.BodyPartImageResource = "anatomyfeature/rightear.jpg";
					anatomyFeature.Name = "Eyes and Ears";
				}
				else if (withinBounds(touchPoint, genitourinary))
				{
					bodyPart = BodyPart.Genitourinay;
					anatomyFeature.BodyPartImageResource = "placeholder.png";
					anatomyFeature.Name = "Genitourinary";
				}
				else if (withinBounds(touchPoint, headRect))
				{
					bodyPart = BodyPart.Head;
					anatomyFeature.BodyPartImageResource = "anatomyfeature/head.jpg";
					anatomyFeature.Name = "Head";
				}
				else if (withinBounds(touchPoint, leftLeg))
				{
					bodyPart = BodyPart.LowerLimb;
					anatomyFeature.BodyPartImageResource = "anatomyfeature/leftleg.jpg";
					anatomyFeature.Name = "Lower Limbs";
				}
				else if (withinBounds(touchPoint, rightLeg))
				{
					bodyPart = BodyPart.LowerLimb;
					anatomyFeature.BodyPartImageResource = "anatomyfeature/rightleg.jpg";
					anatomyFeature.Name = "Lower Limbs";
				}
				else if (withinBounds(touchPoint, noseAndMouth))
				{
					bodyPart = BodyPart.NoseAndMouth;
					anatomyFeature.BodyPartImageResource = "anatomyfeature/mouth.jpg";
					anatomyFeature.Name = "Nose and Mouth";
				}
				else if (withinBounds(touchPoint, leftArm))
				{
					bodyPart = BodyPart.UpperLimb;
					anatomyFeature.BodyPartImageResource = "anatomyfeature/leftarm.jpg";
					anatomyFeature.Name = "Upper Limbs";
				}
				else if (withinBounds(touchPoint, rightArm))
				{
					bodyPart = BodyPart.UpperLimb;
					anatomyFeature.BodyPartImageResource = "anatomyfeature/rightarm.jpg";
					anatomyFeature.Name = "Upper Limbs";
				}
				else 
				{
					anatomyFeature.BodyPartImageResource = "placeholder.png";
					anatomyFeature.Name = "None";
				}
			}
			else 
			{
				if (withinBounds(touchPoint, anus))
				{
					bodyPart = BodyPart.Anus;
					anatomyFeature.BodyPartImageResource = "placeholder.png";
					anatomyFeature.Name = "Anus";
				}
				else if (withinBounds(touchPoint, neckAndBack))
				{
					bodyPart = BodyPart.NeckAndBack;
					anatomyFeature.BodyPartImageResource = "placeholder.png";
					anatomyFeature.Name = "Neck and Back";
				}
			}
			anatomyFeature.BodyPart = bodyPart;
			return anatomyFeature;
		}

		/// <summary>
		/// The left and bottom edges are inclusive, the right and top edges exclusive. For example,
		/// with X 100 and Width 50, x 100 is inside and x 150 is not.
		/// </summary>
		private bool withinBounds(CGPoint touchPoint, CGRect bounds)
		{
			bool withinBounds = false;

			if (touchPoint.X >= (bounds.X) && touchPoint.X < (bounds.X + bounds.Width) && touchPoint.Y > (bounds.Y) && touchPoint.Y <= (bounds.Y + bounds.Height))
				withinBounds = true;

			return withinBounds;
		}

		private static CGRect boundingBox(double left, double top, double right, double bottom)
		{
			return new CGRect(left, top, right - left, bottom - top);
		}

		/// <summary>
		/// Scales fractional bounds by the measured size. For example, with imgHeight 800, top 0.5
		/// and bottom 0.75 give Y 400 and Height 200.
		/// </summary>
		private CGRect boundingBoxToScreen(double left, double top, double right, double bottom)
		{
			return new CGRect(imgWidth * left, imgHeight * top, imgWidth * right - imgWidth * left, imgHeight * bottom - imgHeight * top);
		}

		public override void OnPause()
		{
			// OnPause and OnStop both report false under the tag "BirthDefectbabyView"; OnStart
			// and OnResume report true under the same tag.
			GlobalClass.ResumedOrPaused(false, "BirthDefectbabyView");
			base.OnPause();
		}
		public override void OnStop()
		{   
			GlobalClass.ResumedOrPaused(false, "BirthDefectbabyView");
			base.OnStop();
		}
		public override void OnResume()
		{
			// Marks the birth-defect tab as current on the hosting MainTabActivity.
			base.OnResume();
			((MainTabActivity)Activity).currentTabResourceId = Resource.Id.tab_birthdefectview;

			GlobalClass.ResumedOrPaused(true, "BirthDefectbabyView"); 
		}

		private void showHideEditingMessage()
		{   
			if (GlobalClass.EditingObservationLog != null)
			{
				var icdCode = GlobalClass.EditingObservationLog.EditingIcdCode;
			}
		}

		/// <summary>
		/// Re-registers this fragment as the activity's birthDefectInstance each time it starts,
		/// replacing the value goToNextStage set.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();

			GlobalClass.ResumedOrPaused(true, "BirthDefectbabyView");

			if (!done)
			{
				done = true;
			}

			((MainTabActivity)Activity).birthDefectInstance = this;
		}   
	}
}
