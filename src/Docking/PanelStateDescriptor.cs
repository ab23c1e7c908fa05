/*
 * Serializable record of one panel's name, visibility and activity; XmlSerializer uses the
 * parameterless constructor and the public setters to fill it when the panes file is read.
 */
namespace Welnevel.Ted.Editor.Docking
{
	public sealed class PanelStateDescriptor
	{
		public string Name { get; set; }

		public bool IsVisible { get; set; }

		public bool IsActive { get; set; }

		// ReSharper disable once UnusedMember.Local
		private PanelStateDescriptor()
		{
		}

		public PanelStateDescriptor(string name, bool isVisible, bool isActive)
		{
			Name = name;
			IsVisible = isVisible;
			IsActive = isActive;
		}
	}
}
