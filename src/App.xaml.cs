/*
 * Reads the tool's settings from a registry key into one RegistryData object, then handles the
 * command line before any window opens. With a single help switch it prints the help text and
 * quits. Otherwise each argument is written into a RegistryData property by reflection and the
 * whole set is saved. Errors are shown on a console and end the process with exit code 1. A silent
 * run ends after saving, and any other run opens MainWindow on the same RegistryData.
 */
using System;
using System.Linq;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Reflection;

namespace WebGateTool
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		public static Boolean Embedded { get; set; }
		public static bool AppInitilizing = false;
		public static readonly string DEFAULT_MESSAGE = "Please select the certificate.";

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			if (!File.Exists("CredentialManager.dll"))
			{
				EmbeddedAssembly.Load("CredentialManager.dll", "CredentialManager.dll");
				// The resolver is attached only when the DLL is not found relative to the current
				// directory, so a copy on disk is loaded the normal way.
				AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
			}
			var tempData = new RegistryData("Software\\Mercury Interactive\\TestDirector\\WEB");
			tempData.LoadData();
			// Silent is reset after loading, so only an argument given in this run can end the app
			// without a window.
			tempData.Silent = false;

			if (e.Args.Count() == 1 && ( e.Args[0] == "/?" || e.Args[0] == "/help" || e.Args[0] == "/h"  ))
			{
				ConsoleManager.Show();
				InputParam.GetHelpStrings().ForEach( x => Console.WriteLine(x));
				// No window opens, so the process ends here; its console closes with it, so the
				// help stays until the user has read it.
				Console.WriteLine("Press Enter to exit.");
				Console.ReadLine();
				this.Shutdown();
				return;
			}

			try { this.PerformSaveParams(e.Args, tempData); }
			catch (Exception ex)
			{
				ConsoleManager.Show();
				// Exceptions thrown inside a property setter called through PropertyInfo.SetValue
				// arrive wrapped in TargetInvocationException, so the inner message is the useful
				// one.
				if (ex is TargetInvocationException && ex.InnerException != null)
					Console.WriteLine(ex.InnerException.Message);
				else
					Console.WriteLine(ex.Message);

				Console.WriteLine("Press Enter to exit.");
				Console.ReadLine();
				this.Shutdown(1);
				return;
			}

			if (tempData.Silent)
			{
				this.Shutdown();
				return;
			}

			new MainWindow(tempData).Show();

		}

		private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			return EmbeddedAssembly.Get(args.Name);
		}

		/// <summary>
		/// An empty argument list returns before SaveData, so a plain launch does not rewrite the
		/// registry. If any argument throws, SaveData is never reached and nothing from this run is
		/// saved.
		/// </summary>
		private void PerformSaveParams(string[] args, RegistryData data)
		{
			if (args.Count() == 0) return;

			foreach (string arg in args)
			{
				InputParam param = InputParam.GetInputParam(arg);
				var prop = data.GetType().GetProperty(param.PropertyName);
							
				// Each case uses InputParam's explicit conversion to the property's type; any type
				// not listed falls through to the string conversion.
				switch (param.Type)
				{
					
					case DataFieldType.Bool:
						prop.SetValue(data, (bool)param, null);
						break;

					case DataFieldType.QcchSslTypes:
						prop.SetValue(data, (QcchSslTypes)param, null);
						break;

					case DataFieldType.AddBasicAuthHeaderModes:
						prop.SetValue(data, (AddBasicAuthHeaderModes)param, null);
						break;

					case DataFieldType.AuthenticationModes:
						prop.SetValue(data, (ALMAuthenticationModes)param, null);
						break;

					case DataFieldType.Certificate:
						prop.SetValue(data, (X509Certificate2)param, null);
						break;
												
					default:
						prop.SetValue(data, (string)param, null);
						break;
				}
			}

			data.SaveData();
		}
	}
}
