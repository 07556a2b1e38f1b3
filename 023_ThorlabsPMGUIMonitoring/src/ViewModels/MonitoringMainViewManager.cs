/*
 * Supplies the monitoring main view's title and a zero margin, and keeps the title in step with
 * the language by looking it up again whenever LocalizeDictionary.Instance raises PropertyChanged.
 */
using System;
using System.Windows;
using Prism.Mvvm;
using Thorlabs.PMGUI.SharedResources;
using WPFLocalizeExtension.Engine;

namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
	public class MonitoringMainViewManager : BindableBase
	{
		#region privates

		private string title;

		#endregion
		public string Title
		{
			get { return title; }
			set
			{
				if (title == value) return;
				title = value;
				RaisePropertyChanged("Title");
			}
		}
		/// <summary>
		/// Plain auto-property, so a later change raises no notification to bound views.
		/// </summary>
		public Thickness Margin { get; set; }
		public MonitoringMainViewManager()
		{
			// This lookup has no fallback, so an exception here leaves the constructor.
			this.Title = LocalizationProvider.GetLocalizedValue("Monitoring");
			this.Margin = new Thickness(0, 0, 0, 0);

			LocalizeDictionary.Instance.PropertyChanged += LocalizeDictionaryChanged;
		}
		private void LocalizeDictionaryChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
				this.Title = LocalizationProvider.GetLocalizedValue("Monitoring");
			}
			catch (Exception)
			{
				// Any failed lookup falls back to the fixed text "Monitoring".
				this.Title = "Monitoring";
			}
		}
	}
}
