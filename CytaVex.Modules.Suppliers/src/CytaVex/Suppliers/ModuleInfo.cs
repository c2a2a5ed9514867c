/*
 * Implements IModuleInfo for the suppliers module, and its dependency-injection hook registers
 * nothing with the given ServiceCollection.
 */
using System.Runtime.CompilerServices;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Controls.Navigation;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Suppliers.Dtos;
using CytaVex.Suppliers.Interfaces;
using CytaVex.Suppliers.Uis;
using Microsoft.Extensions.DependencyInjection;
using Platform.Apps.Sdk.Modules;

namespace CytaVex.Suppliers;

public class ModuleInfo : IModuleInfo
{
	public void ConfigureDependencyInjection(ServiceCollection services)
	{
	}
}
