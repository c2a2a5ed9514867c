/*
 * Shows a confirmation dialog whose view model is created through the application's service
 * provider. That view model gets either no arguments or a schedule-amount payload with an optional
 * project id. Pointer handlers on the top bar let the user drag the window. A press records the
 * pointer position and sets a shared flag, each move shifts the window by the pointer's offset
 * from that position, and a release clears the flag. A close button shuts the window that hosts
 * it.
 */
using CytaVex.Modules.Promotions.Models;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using System;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments
{
    public partial class ConfirmationBox : ReactiveWindow<ConfirmationBoxViewModel>
    {
        /// <summary>
        /// True only between a press on the top bar and the next release; move events change
        /// nothing while it is false.
        /// </summary>
        private bool _mouseDownForWindowMoving = false;
        /// <summary>
        /// Pointer position, relative to this window, captured at press time and used as the
        /// reference for every drag step.
        /// </summary>
        private PointerPoint _originalPoint;

        public ConfirmationBox()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
            });

            this.DataContext = (ConfirmationBoxViewModel)CytaVex.Apps.MVVM.Services.Application.ApplicationServiceProvider.CreateInstance(typeof(ConfirmationBoxViewModel), Array.Empty<object>());
        }

        public ConfirmationBox(CreateScheduleAmountDto input, Guid? projectId = null)
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
            });

            // A null payload builds the view model with no arguments; otherwise the payload and the
            // lot's programme are its constructor arguments.
            this.DataContext = input switch
            {
                null => (ConfirmationBoxViewModel)CytaVex.Apps.MVVM.Services.Application.ApplicationServiceProvider.CreateInstance(typeof(ConfirmationBoxViewModel), Array.Empty<object>()),
                _ => (ConfirmationBoxViewModel)CytaVex.Apps.MVVM.Services.Application.ApplicationServiceProvider.CreateInstance(typeof(ConfirmationBoxViewModel), new object[] { input, projectId }),
            };
        }
        void TopbarBack_PointerMoved(object sender, PointerEventArgs e)
        {
            if (_mouseDownForWindowMoving)
            {
                var currentPoint = e.GetCurrentPoint(this);
                // The point is measured relative to the window, which moves along with the
                // pointer, so each step adds only new movement. For example, a press at (10, 5)
                // and a move to (15, 8) shift the window by (5, 3); the int casts drop fractional
                // pixels.
                this.Position = new PixelPoint(this.Position.X + (int)(currentPoint.Position.X - _originalPoint.Position.X), this.Position.Y + (int)(currentPoint.Position.Y - _originalPoint.Position.Y));
            }
        }

        void TopbarBack_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            _mouseDownForWindowMoving = false;
        }

        void TopbarBack_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // No drag starts while maximized or full screen, so position changes are never applied
            // in those states.
            if (this.WindowState is WindowState.Maximized or WindowState.FullScreen)
            {
                return;
            }

            _mouseDownForWindowMoving = true;
            _originalPoint = e.GetCurrentPoint(this);
        }
        private void CloseButtonClick(object? sender, RoutedEventArgs e)
        {
            // VisualRoot is the top level of this control's visual tree, so closing it dismisses
            // the dialog.
            var parent = (Window)VisualRoot!;
            parent.Close();
        }
    }
}
