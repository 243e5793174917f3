// Stand-in for AndroidX.Fragment.App: Fragment, DialogFragment, FragmentActivity and the FragmentManager whose
// transactions run the fragment lifecycle and put fragment views into containers found in the activity's view tree.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace AndroidX.Core.App
{
	public class ComponentActivity : Android.App.Activity
	{
	}

	public static class ActivityCompat
	{
		/// <summary>
		/// Always false in this stub; on Android it can be true after the user has denied the
		/// permission.
		/// </summary>
		public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission)
		{
			return false;
		}
	}
}

namespace AndroidX.Activity
{
	public class ComponentActivity : AndroidX.Core.App.ComponentActivity
	{
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		/// <summary>
		/// Every permission counts as granted in this stub, whereas Android's ContextCompat returns
		/// Denied for a runtime permission the user has not granted.
		/// </summary>
		public static Permission CheckSelfPermission(Context context, string permission)
		{
			return Permission.Granted;
		}
	}
}

namespace AndroidX.Fragment.App
{
	public class FragmentActivity : AndroidX.Activity.ComponentActivity
	{
		FragmentManager fragments;

		public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this, null);

		public override void OnBackPressed()
		{
			if (SupportFragmentManager.PopBackStackImmediate())
				return;
			base.OnBackPressed();
		}

		internal override void PerformCreate()
		{
			base.PerformCreate();
			SupportFragmentManager.Dispatch();
		}

		internal override void PerformStart(bool restart)
		{
			base.PerformStart(restart);
			SupportFragmentManager.ExecutePendingTransactions();
			SupportFragmentManager.Dispatch();
		}

		internal override void PerformResume()
		{
			base.PerformResume();
			SupportFragmentManager.Dispatch();
		}

		internal override void PerformPause()
		{
			State = LifeState.Started;
			SupportFragmentManager.Dispatch();
			base.PerformPause();
		}

		internal override void PerformStop()
		{
			State = LifeState.Created;
			SupportFragmentManager.Dispatch();
			base.PerformStop();
		}

		internal override void PerformDestroy()
		{
			SupportFragmentManager.DestroyAll();
			base.PerformDestroy();
		}
	}

	public class Fragment : Java.Lang.Object
	{
		public Bundle Arguments { get; set; }

		public FragmentActivity Activity { get; internal set; }

		public Context Context => Activity;

		/// <summary>
		/// Falls back to the system resources when the fragment has no activity, where AndroidX
		/// throws IllegalStateException for a fragment not attached to a context.
		/// </summary>
		public Resources Resources => Activity?.Resources ?? Resources.System;

		public FragmentManager FragmentManager { get; internal set; }

		public View View { get; internal set; }

		public string Tag { get; internal set; }

		public bool RetainInstance { get; set; }

		public bool IsHidden { get; internal set; }

		public bool IsRemoving { get; internal set; }

		internal int ContainerId { get; set; }

		internal bool InstanceCreated { get; set; }

		internal LifeState State { get; set; }

		public FragmentActivity RequireActivity()
		{
			return Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not attached to an activity.");
		}

		public string GetString(int resId)
		{
			return Resources.GetString(resId);
		}

		public void StartActivity(Intent intent)
		{
			RequireActivity().StartActivity(intent);
		}

		/// <summary>
		/// No prompt is shown: this stub grants every requested permission and posts the result to
		/// the looper, so OnRequestPermissionsResult runs on a later pump. On Android the user is
		/// asked and may deny.
		/// </summary>
		public void RequestPermissions(string[] permissions, int requestCode)
		{
			var results = Array.ConvertAll(permissions, p => Permission.Granted);
			AndroidHost.Looper.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
		}

		/// <summary>
		/// Always false here, unlike AndroidX, where it can be true after an earlier denial.
		/// </summary>
		public bool ShouldShowRequestPermissionRationale(string permission)
		{
			return false;
		}

		public virtual void OnAttach(Context context)
		{
		}

		public virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return null;
		}

		public virtual void OnViewCreated(View view, Bundle savedInstanceState)
		{
		}

		public virtual void OnActivityCreated(Bundle savedInstanceState)
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual void OnResume()
		{
		}

		public virtual void OnPause()
		{
		}

		public virtual void OnStop()
		{
		}

		public virtual void OnDestroyView()
		{
		}

		public virtual void OnDestroy()
		{
		}

		public virtual void OnDetach()
		{
		}

		public virtual void OnLowMemory()
		{
		}

		public virtual void OnHiddenChanged(bool hidden)
		{
		}

		public virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
		{
		}

		// The view is made; a dialog fragment shows it in its dialog.
		internal virtual void ViewCreated(ViewGroup container)
		{
			if (View == null)
				return;
			View.Owner = this;
			if (container != null)
			{
				if (View.Parent is ViewGroup old)
					old.RemoveView(View);
				container.AddView(View);
			}
		}

		internal virtual void ViewDestroyed()
		{
			if (View?.Parent is ViewGroup parent)
				parent.RemoveView(View);
		}
	}

	public class DialogFragment : Fragment
	{
		public Dialog Dialog { get; private set; }

		public bool Cancelable { get; set; } = true;

		public bool ShowsDialog { get; set; } = true;

		public void Show(FragmentTransaction transaction, string tag)
		{
			transaction.Add(this, tag);
			transaction.Commit();
		}

		public virtual void Dismiss()
		{
			Dialog?.Dismiss();
			if (FragmentManager != null && !IsRemoving)
			{
				IsRemoving = true;
				FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
			}
		}

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			return new Dialog(Activity);
		}

		public virtual void OnCancel(IDialogInterface dialog)
		{
		}

		public virtual void OnDismiss(IDialogInterface dialog)
		{
		}

		internal override void ViewCreated(ViewGroup container)
		{
			if (!ShowsDialog || ContainerId != 0)
			{
				base.ViewCreated(container);
				return;
			}
			Dialog = OnCreateDialog(null);
			Dialog.SetCancelable(Cancelable);
			if (View != null)
			{
				View.Owner = this;
				Dialog.SetContentView(View);
			}
			Dialog.Fragment = this;
			Dialog.DismissEvent += (s, e) =>
			{
				OnDismiss(Dialog);
				if (FragmentManager != null && !IsRemoving)
				{
					IsRemoving = true;
					FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
				}
			};
			Dialog.CancelEvent += (s, e) => OnCancel(Dialog);
			Dialog.Show();
		}

		internal override void ViewDestroyed()
		{
			if (Dialog != null && Dialog.IsShowing)
				Dialog.Dismiss();
			base.ViewDestroyed();
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly FragmentActivity host;
		internal readonly List<Fragment> Added = new List<Fragment>();
		readonly List<Fragment> retained = new List<Fragment>();
		readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
		readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
		bool executing;
		bool flushPosted;
		int nextIndex;

		internal FragmentManager(FragmentActivity host, Fragment parent)
		{
			this.host = host;
			ParentFragment = parent;
		}

		internal Fragment ParentFragment { get; }

		public int BackStackEntryCount => backStack.Count;

		public FragmentTransaction BeginTransaction()
		{
			return new FragmentTransaction(this);
		}

		public Fragment FindFragmentByTag(string tag)
		{
			if (tag == null)
				return null;
			return Added.LastOrDefault(f => f.Tag == tag) ?? retained.LastOrDefault(f => f.Tag == tag);
		}

		public Fragment FindFragmentById(int id)
		{
			return Added.LastOrDefault(f => f.ContainerId == id);
		}

		public IBackStackEntry GetBackStackEntryAt(int index)
		{
			return backStack[index];
		}

		public void PopBackStack()
		{
			Enqueue(null);
		}

		public bool PopBackStackImmediate()
		{
			ExecutePendingTransactions();
			if (backStack.Count == 0)
				return false;
			Pop();
			return true;
		}

		public bool ExecutePendingTransactions()
		{
			// A call made while transactions are already running returns false here; AndroidX
			// throws IllegalStateException when the FragmentManager is already executing
			// transactions.
			if (executing)
				return false;
			var any = false;
			executing = true;
			try
			{
				while (pending.Count > 0)
				{
					var next = pending[0];
					pending.RemoveAt(0);
					any = true;
					if (next.IsPop)
					{
						if (backStack.Count > 0)
							Pop();
					}
					else
						Run(next);
				}
			}
			finally
			{
				executing = false;
			}
			return any;
		}

		internal int Enqueue(FragmentTransaction transaction)
		{
			pending.Add(transaction ?? FragmentTransaction.PopRequest(this));
			if (!flushPosted)
			{
				flushPosted = true;
				AndroidHost.Looper.Post(() =>
				{
					flushPosted = false;
					ExecutePendingTransactions();
				});
			}
			if (transaction != null && transaction.OnBackStack)
				return transaction.Index = nextIndex++;
			return -1;
		}

		void Run(FragmentTransaction t)
		{
			foreach (var op in t.Ops)
			{
				switch (op.Kind)
				{
					case OpKind.Add:
						AddFragment(op.Fragment, op.ContainerId, op.Tag);
						break;
					case OpKind.Replace:
						foreach (var old in Added.Where(f => f.ContainerId == op.ContainerId && f != op.Fragment).ToList())
						{
							op.Removed.Add(old);
							RemoveFragment(old, t.OnBackStack);
						}
						AddFragment(op.Fragment, op.ContainerId, op.Tag);
						break;
					case OpKind.Remove:
						RemoveFragment(op.Fragment, t.OnBackStack);
						break;
					case OpKind.Hide:
						SetHidden(op.Fragment, true);
						break;
					case OpKind.Show:
						SetHidden(op.Fragment, false);
						break;
				}
			}
			if (t.OnBackStack)
				backStack.Add(t);
		}

		void Pop()
		{
			var t = backStack[backStack.Count - 1];
			backStack.RemoveAt(backStack.Count - 1);
			for (var i = t.Ops.Count - 1; i >= 0; i--)
			{
				var op = t.Ops[i];
				switch (op.Kind)
				{
					case OpKind.Add:
						RemoveFragment(op.Fragment, false);
						break;
					case OpKind.Replace:
						RemoveFragment(op.Fragment, false);
						foreach (var old in op.Removed)
							AddFragment(old, old.ContainerId, old.Tag);
						break;
					case OpKind.Remove:
						AddFragment(op.Fragment, op.Fragment.ContainerId, op.Fragment.Tag);
						break;
					case OpKind.Hide:
						SetHidden(op.Fragment, false);
						break;
					case OpKind.Show:
						SetHidden(op.Fragment, true);
						break;
				}
			}
		}

		void AddFragment(Fragment f, int containerId, string tag)
		{
			if (Added.Contains(f))
				return;
			retained.Remove(f);
			f.ContainerId = containerId;
			if (tag != null)
				f.Tag = tag;
			f.FragmentManager = this;
			f.IsRemoving = false;
			Added.Add(f);
			MoveToState(f, HostState, true);
		}

		void RemoveFragment(Fragment f, bool keep)
		{
			if (!Added.Remove(f))
				return;
			f.IsRemoving = true;
			MoveToState(f, LifeState.Initial, keep);
			if (keep)
				retained.Add(f);
			else
				f.FragmentManager = null;
		}

		void SetHidden(Fragment f, bool hidden)
		{
			if (f.IsHidden == hidden)
				return;
			f.IsHidden = hidden;
			if (f.View != null)
				f.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
			f.OnHiddenChanged(hidden);
		}

		LifeState HostState
		{
			get
			{
				var state = host?.State ?? LifeState.Initial;
				if (ParentFragment != null && ParentFragment.State < state)
					state = ParentFragment.State;
				return state == LifeState.Destroyed ? LifeState.Initial : state;
			}
		}

		// Brings every added fragment to the host's state (after the host's own lifecycle step).
		internal void Dispatch()
		{
			foreach (var f in Added.ToList())
				MoveToState(f, HostState, true);
		}

		internal void DestroyAll()
		{
			foreach (var f in Added.ToList())
				MoveToState(f, LifeState.Initial, false);
			Added.Clear();
			retained.Clear();
			backStack.Clear();
			pending.Clear();
		}

		// The fragment lifecycle: up to Created (with its view), Started, Resumed; down again, keeping the instance when it
		// is kept on the back stack.
		void MoveToState(Fragment f, LifeState target, bool keepInstance)
		{
			if (target >= LifeState.Created)
			{
				if (!f.InstanceCreated)
				{
					f.Activity = host;
					f.OnAttach(host);
					// The lifecycle calls get a null Bundle every time, because this stub keeps
					// and restores no saved state; on Android a recreated fragment gets its saved
					// state.
					f.OnCreate(null);
					f.InstanceCreated = true;
					f.State = LifeState.Created;
				}
				if (f.View == null && f.State <= LifeState.Created)
				{
					ViewGroup container = null;
					if (f.ContainerId != 0)
					{
						container = FindContainer(f.ContainerId);
						if (container == null)
							throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + f.ContainerId.ToString("x") + " (" + AndroidHost.ResourceTable.NameOf(f.ContainerId) + ") for fragment " + f.GetType().Name);
					}
					f.View = f.OnCreateView(LayoutInflater.From(host), container, null);
					f.ViewCreated(container);
					if (f.View != null)
					{
						if (f.IsHidden)
							f.View.Visibility = ViewStates.Gone;
						f.OnViewCreated(f.View, null);
					}
					f.OnActivityCreated(null);
				}
				if (target >= LifeState.Started && f.State < LifeState.Started)
				{
					f.OnStart();
					f.State = LifeState.Started;
				}
				if (target >= LifeState.Resumed && f.State < LifeState.Resumed)
				{
					f.OnResume();
					f.State = LifeState.Resumed;
				}
			}
			if (target < LifeState.Resumed && f.State == LifeState.Resumed)
			{
				f.OnPause();
				f.State = LifeState.Started;
			}
			if (target < LifeState.Started && f.State == LifeState.Started)
			{
				f.OnStop();
				f.State = LifeState.Created;
			}
			if (target < LifeState.Created && f.InstanceCreated)
			{
				if (f.View != null)
				{
					f.ViewDestroyed();
					f.OnDestroyView();
					f.View = null;
				}
				if (!keepInstance)
				{
					f.OnDestroy();
					f.OnDetach();
					f.InstanceCreated = false;
					f.State = LifeState.Initial;
				}
			}
		}

		ViewGroup FindContainer(int id)
		{
			if (ParentFragment?.View != null && ParentFragment.View.FindViewById(id) is ViewGroup inParent)
				return inParent;
			return host?.DecorView.FindViewById(id) as ViewGroup;
		}

		public interface IBackStackEntry : Android.Runtime.IJavaObject
		{
			int Id { get; }
		}
	}

	internal enum OpKind
	{
		Add,
		Replace,
		Remove,
		Hide,
		Show,
	}

	internal sealed class Op
	{
		public OpKind Kind;
		public Fragment Fragment;
		public int ContainerId;
		public string Tag;
		public readonly List<Fragment> Removed = new List<Fragment>();
	}

	public class FragmentTransaction : Java.Lang.Object, FragmentManager.IBackStackEntry
	{
		readonly FragmentManager manager;
		bool committed;

		internal FragmentTransaction(FragmentManager manager)
		{
			this.manager = manager;
		}

		internal static FragmentTransaction PopRequest(FragmentManager manager)
		{
			return new FragmentTransaction(manager) { IsPop = true };
		}

		internal List<Op> Ops { get; } = new List<Op>();

		internal bool OnBackStack { get; private set; }

		internal bool IsPop { get; private set; }

		internal int Index { get; set; } = -1;

		public int Id => Index;

		public string Name { get; private set; }

		public FragmentTransaction Add(int containerViewId, Fragment fragment)
		{
			return Add(containerViewId, fragment, null);
		}

		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
		{
			Ops.Add(new Op { Kind = OpKind.Add, Fragment = fragment, ContainerId = containerViewId, Tag = tag });
			return this;
		}

		public FragmentTransaction Add(Fragment fragment, string tag)
		{
			return Add(0, fragment, tag);
		}

		public FragmentTransaction Replace(int containerViewId, Fragment fragment)
		{
			return Replace(containerViewId, fragment, null);
		}

		public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
		{
			Ops.Add(new Op { Kind = OpKind.Replace, Fragment = fragment, ContainerId = containerViewId, Tag = tag });
			return this;
		}

		public FragmentTransaction Remove(Fragment fragment)
		{
			Ops.Add(new Op { Kind = OpKind.Remove, Fragment = fragment });
			return this;
		}

		public FragmentTransaction AddToBackStack(string name)
		{
			OnBackStack = true;
			Name = name;
			return this;
		}

		/// <summary>
		/// Commit has no check for state already saved, so it never throws for state loss as
		/// AndroidX does after OnSaveInstanceState; this is why CommitAllowingStateLoss is the same
		/// call here.
		/// </summary>
		public int Commit()
		{
			if (committed)
				throw new Java.Lang.IllegalStateException("commit already called");
			committed = true;
			return manager.Enqueue(this);
		}

		public int CommitAllowingStateLoss()
		{
			return Commit();
		}
	}
}
