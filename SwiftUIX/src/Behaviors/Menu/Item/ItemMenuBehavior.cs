/*
 * Attaches to a UI element and turns its mouse enter, leave and press events into calls on two
 * bound commands. Entering sends a tuple of true and the bound item view model to the hover
 * command, and leaving sends false with the same view model. A mouse press sends the view model,
 * the parent item collection and the container border, nested as tuples, to the select command.
 * Handlers are subscribed in OnAttached and removed in OnDetaching, so events stop reaching the
 * commands once the behavior is detached. A command that is left unset is skipped through the
 * null-conditional call.
 */
using Microsoft.Xaml.Behaviors;
using SwiftUIX.Commands.Base;
using SwiftUIX.ViewModel.Menu.Item;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SwiftUIX.Behaviors.Menu.Item
{
	#region Menu Item
	public class ItemMenuBehavior : Behavior<UIElement>
	{
		#region PROPERTIES
		/// <summary>
		/// Registered as HoverItemMenuCommand, the name XAML uses to set or bind it.
		/// </summary>
		public static DependencyProperty HoverItemMenuProperty = DependencyProperty.Register("HoverItemMenuCommand", typeof(BaseCommand), typeof(ItemMenuBehavior));
		public BaseCommand HoverItemMenuCommand
		{
			get { return (BaseCommand)GetValue(HoverItemMenuProperty); }
			set { SetValue(HoverItemMenuProperty, value); }
		}

		public static DependencyProperty SelectItemMenuProperty = DependencyProperty.Register("SelectItemMenuCommand", typeof(BaseCommand), typeof(ItemMenuBehavior));
		public BaseCommand SelectItemMenuCommand
		{
			get { return (BaseCommand)GetValue(SelectItemMenuProperty); }
			set { SetValue(SelectItemMenuProperty, value); }
		}

		public static DependencyProperty ParentItemsProperty = DependencyProperty.Register("ParentItems", typeof(IEnumerable), typeof(ItemMenuBehavior));
		public IEnumerable ParentItems
		{
			get { return (IEnumerable)GetValue(ParentItemsProperty); }
			set { SetValue(ParentItemsProperty, value); }
		}

		public static DependencyProperty SelfViewModelProperty = DependencyProperty.Register("SelfViewModel", typeof(ItemMenuViewModel), typeof(ItemMenuBehavior));
		public ItemMenuViewModel SelfViewModel
		{
			get { return (ItemMenuViewModel)GetValue(SelfViewModelProperty); }
			set { SetValue(SelfViewModelProperty, value); }
		}

		public static DependencyProperty ContainerProperty = DependencyProperty.Register("Container", typeof(Border), typeof(ItemMenuBehavior));
		public Border Container
		{
			get { return (Border)GetValue(ContainerProperty); }
			set { SetValue(ContainerProperty, value); }
		}
		#endregion

		#region OVERRIDE
		protected override void OnAttached()
		{
			AssociatedObject.MouseEnter += OnEnterItemMenu;
			AssociatedObject.MouseLeave += OnLeaveItemMenu;
			// Selection fires on MouseDown rather than on a click, so pressing any mouse button
			// selects the item.
			AssociatedObject.MouseDown += OnSelectItemMenu;
		}

		protected override void OnDetaching()
		{
			AssociatedObject.MouseEnter -= OnEnterItemMenu;
			AssociatedObject.MouseLeave -= OnLeaveItemMenu;
			AssociatedObject.MouseDown -= OnSelectItemMenu;
		}
		#endregion

		#region EVENT HANDLER
		private void OnEnterItemMenu(Object sender, MouseEventArgs e)
		{
			// Item1 set to true marks the pointer entering. Item2 is null if SelfViewModel was
			// never bound.
			Tuple<Boolean, ItemMenuViewModel> parameter = new Tuple<Boolean, ItemMenuViewModel>(true, SelfViewModel);
			HoverItemMenuCommand?.Execute(parameter);
		}

		private void OnLeaveItemMenu(Object sender, MouseEventArgs e)
		{
			Tuple<Boolean, ItemMenuViewModel> parameter = new Tuple<Boolean, ItemMenuViewModel>(false, SelfViewModel);
			HoverItemMenuCommand?.Execute(parameter);
		}

		private void OnSelectItemMenu(Object sender, MouseEventArgs e)
		{
			// The select command gets Tuple<Tuple<view model, parent items>, border>, so its
			// handler must read Item1.Item1, Item1.Item2 and Item2 in exactly this shape.
			Tuple<Tuple<ItemMenuViewModel, IEnumerable>, Border> parameter = new Tuple<Tuple<ItemMenuViewModel, IEnumerable>, Border>(new Tuple<ItemMenuViewModel, IEnumerable>(SelfViewModel, ParentItems), Container);
			SelectItemMenuCommand?.Execute(parameter);
		}
		#endregion
	}
	#endregion
}
