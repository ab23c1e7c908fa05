/*
 * Saves and restores the docking arrangement as two files in the user's application data folder.
 * One file is an XML list of each panel's name, visibility and activity, and the other holds the
 * layout that the dock manager writes itself. Loading reads them in that order: the list rebuilds
 * the panel view models through the factory, then panels that the saved layout does not mention
 * are dropped, then the dock manager restores the layout. A failed load logs the file with its
 * content, deletes it, empties the panel collection and returns false.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Xml.Serialization;
using DevExpress.Xpf.Docking;
using NLog;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Wpf.Core.Helpers;

namespace Welnevel.Ted.Editor.Docking
{
	public static class DockingLayoutHelper
	{
		private const string LayoutFileName = "Docking_Layout.xml";
		private const string PanesFileName = "Docking_Panes.xml";

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public static void SaveLayout(DockLayoutManager dockManager, ObservableCollection<BasePanelViewModel> dockingPanels)
		{
			// Takes a snapshot of each panel's state, keyed by its type name.
			IList<PanelStateDescriptor> panelsState = dockingPanels.Select(x => new PanelStateDescriptor(x.Name, x.IsVisible, x.IsActive)).ToList();
			// FileMode.Create truncates any earlier file, so no stale content stays after the new
			// data.
			using (FileStream fileStream = File.Open(Path.Combine(GetUserAppDataRootDir(), PanesFileName), FileMode.Create))
			{
				// The serializer is built for the runtime type of the list,
				// List<PanelStateDescriptor>, which is the same type the loader deserializes.
				XmlSerializer serializer = new XmlSerializer(panelsState.GetType(), new[] { typeof(PanelStateDescriptor) });
				serializer.Serialize(fileStream, panelsState);
			}
			using (FileStream fileStream = File.Open(Path.Combine(GetUserAppDataRootDir(), LayoutFileName), FileMode.Create))
			{
				fileStream.Seek(0, SeekOrigin.Begin);
				dockManager.SaveLayoutToStream(fileStream);
			}
		}

		/// <summary>
		/// Returns true only when both files exist and load; whenever it returns false, the caller
		/// is left with an empty panel collection.
		/// </summary>
		public static bool LoadLayout(DockLayoutManager dockManager, ViewModelFactory viewModelFactory, ObservableCollection<BasePanelViewModel> dockingPanels)
		{
			if (!LoadPanesContent(viewModelFactory, dockingPanels))
			{
				return false;
			}
			if (!LoadPanesLayout(dockManager, dockingPanels))
			{
				return false;
			}
			return true;
		}

		#region Panes

		/// <summary>
		/// Rebuilds the panel collection from scratch, creating each view model by its saved name
		/// through the factory.
		/// </summary>
		private static bool LoadPanesContent(ViewModelFactory viewModelFactory, IList<BasePanelViewModel> dockingPanels)
		{
			string filePath = Path.Combine(GetUserAppDataRootDir(), PanesFileName);
			if (!File.Exists(filePath))
			{
				dockingPanels.Clear();
				return false;
			}
			try
			{
				using (FileStream fileStream = File.OpenRead(filePath))
				{
					List<PanelStateDescriptor> panelStates = new List<PanelStateDescriptor>();
					XmlSerializer serializer = new XmlSerializer(panelStates.GetType(), new[] { typeof(PanelStateDescriptor) });
					fileStream.Seek(0, SeekOrigin.Begin);
					IList<PanelStateDescriptor> dockingPanelStates = (IList<PanelStateDescriptor>)serializer.Deserialize(fileStream);
					dockingPanels.Clear();
					foreach (PanelStateDescriptor panelState in dockingPanelStates)
					{
						try
						{
							// If the factory throws TypeLoadException for a name, only that entry
							// is skipped and the remaining panels still load.
							BasePanelViewModel panel = viewModelFactory.CreatePanelViewModel(panelState.Name);
							// A panel saved as visible is shown again only if it can be displayed
							// now; the panel is added to the collection either way.
							if (panelState.IsVisible && panel.CanBeDisplayed())
							{
								panel.ShowPanel(panelState.IsActive);
							}
							// When the file repeats a name and the factory returns the same
							// instance, the panel is added only once.
							if (!dockingPanels.Contains(panel))
							{
								dockingPanels.Add(panel);
							}
						}
						catch (System.TypeLoadException)
						{
						}
					}
				}
			}
			catch (System.Exception e)
			{
				// The log message includes the file's content, so it is read here, before the file
				// is deleted.
				Logger.ErrorException(GetLoggingMessage(Messages.M127, filePath), e);
				if (File.Exists(filePath))
				{
					File.Delete(filePath);
				}
				dockingPanels.Clear();
				return false;
			}
			return true;
		}

		private static bool LoadPanesLayout(DockLayoutManager dockManager, IList<BasePanelViewModel> dockingPanels)
		{
			string filePath = Path.Combine(GetUserAppDataRootDir(), LayoutFileName);
			if (!File.Exists(filePath))
			{
				dockingPanels.Clear();
				return false;
			}
			try
			{
				// This runs before the restore, so panels the layout does not mention are removed
				// first; a layout file that is not valid XML already throws here and goes to the
				// catch.
				RemovePanelsThatAreNotInLayout(filePath, dockingPanels);
				using (FileStream fileStream = File.OpenRead(filePath))
				{
					fileStream.Seek(0, SeekOrigin.Begin);
					dockManager.RestoreLayoutFromStream(fileStream);
				}
			}
			catch (System.Exception e)
			{
				Logger.ErrorException(GetLoggingMessage(Messages.M121, filePath), e);
				if (File.Exists(filePath))
				{
					File.Delete(filePath);
				}
				dockingPanels.Clear();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Remove panels from collection in some cases of failure.
		/// This situation is this: the collection of panel view models has changed, but you load a old layout file from previous version of
		/// application:
		/// - some new panels are not in layout at all and when app starts, no error will be thrown; panel is not visible in editor UI,
		///	- some removed panels are still in layout and application will still work; panel is not present in editor UI.
		/// </summary>
		/// <param name="layoutFilePath">Path of layout XML file.</param>
		/// <param name="dockingPanels">Collection of panels.</param>
		private static void RemovePanelsThatAreNotInLayout(string layoutFilePath, IList<BasePanelViewModel> dockingPanels)
		{
			// Takes the text of every 'property' element whose name attribute is 'Name' and treats
			// it as a panel name to match against each view model's type name.
			IList<XElement> nameProperties = XDocument.Load(layoutFilePath).Descendants("property").Where(x => x.Attribute("name").Value == "Name").ToList();
			IList<string> presentPanelNames = nameProperties.Select(element => element.Value).ToList();
			// ToList copies the matches first, so removing items from dockingPanels does not
			// disturb the enumeration.
			foreach (BasePanelViewModel panelViewModel in dockingPanels.Where(panelViewModel => !presentPanelNames.Contains(panelViewModel.Name)).ToList())
			{
				dockingPanels.Remove(panelViewModel);
			}
		}

		#endregion

		#region Private helper methods

		private static string GetUserAppDataRootDir()
		{
			return ApplicationDataDirectoryProvider.GetUserAppDataPath();
		}


		/// <summary>
		/// Fills placeholder {0} with the path and {1} with the file's full text, or with a fixed
		/// note when the file is missing or cannot be read.
		/// </summary>
		private static string GetLoggingMessage(string baseMessage, string filePath)
		{
			string fileContent = "(soubor neexistuje)";
			if (File.Exists(filePath))
			{
				try
				{
					using (StreamReader reader = File.OpenText(filePath))
					{
						fileContent = reader.ReadToEnd();
					}
				}
				catch (System.Exception)
				{
					fileContent = "(soubor se nepodařilo přečíst)";
				}
			}
			return string.Format(baseMessage, filePath, fileContent);
		}

		#endregion
	}
}
