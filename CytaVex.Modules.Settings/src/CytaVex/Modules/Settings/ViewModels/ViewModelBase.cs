/*
 * Base class for settings view models that keeps the injected service provider and lets subclasses
 * resolve services from it. It also lets them open dialogs through the registered application
 * manager.
 */
using System;
using CytaVex.Apps.MVVM.Core;
using CytaVex.Apps.MVVM.Core.Properties;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace CytaVex.Modules.Settings.ViewModels
{
    public abstract class ViewModelBase(IServiceProvider serviceProvider) : ViewModel
    {
        protected private readonly IServiceProvider serviceProvider = serviceProvider;
        /// <summary>
        /// The application manager is looked up on every call, so this throws if none is
        /// registered. The parent and parameter are handed on to ShowDialog unchanged.
        /// </summary>
        protected private T ShowWindow<T>(ViewModelBase? parent = null, Object? parameter = null) where T : ViewModelBase
        {
            var window = serviceProvider.GetRequiredService<IApplicationManager>().ShowDialog<T>(parent, parameter);
            return window;
        }
        protected private T GetService<T>() where T : notnull
        {
            return serviceProvider.GetRequiredService<T>();
        }
    }
}
