/*
 * A ribbon widget that takes a map control when it is built and adds no ribbon commands, because
 * GetRibbonCommands yields an empty sequence.
 */
using System.Collections.Generic;
using DevExpress.Mvvm;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Base;
using Welnevel.Ted.Editor.Widgets.MapWindow;

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors
{
	public class DummyToolsWidget : RibbonWidgetBase
	{
		readonly IMapControl _mapControl;

		public DummyToolsWidget(IMapControl mapControl)
		{
			_mapControl = mapControl;
		}

		public override IEnumerable<RibbonCommandViewModel> GetRibbonCommands()
		{
		    yield break;
		}
    }
}
