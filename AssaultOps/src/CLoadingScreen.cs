/*
 * Loading screen that writes the level description from the CLevelParams passed on open into its
 * "LevelDescription" label. It opens the "BlackScreen" layer together with itself and closes it
 * again when it closes. In both methods the base class runs first.
 */
using Engine;
using Engine.Graphics;
using Engine.Gui;
using Engine.Games;
using Engine.Games.Action;
using Engine.Logic;
using Engine.Physics;
using Engine.Input;
using Engine.AI;

namespace TaskForce
{
	 //-------------------------------------------------------------------------------------------------------------------------------
	public class CLoadingScreen : Engine.Games.CLoadingScreen
	{
		//-------------------------------------------------------------------------------------------------------------------------------
      	public CLoadingScreen(CLayerParams param) : base(param) {}

      	//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnOpen(object param)
		{
			base.OnOpen(param);

			// level description
			CLevelParams levelParams = param as CLevelParams;
			// A param that is not a CLevelParams gives an empty string, so the label never
			// receives null.
			string levelDescription = levelParams != null ? levelParams.LevelDescription : "";
			ChangeLabelText("LevelDescription", levelDescription);

			// black screen
			Engine.Gui.API.LayerManager.OpenLayer("BlackScreen", null);
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnClose(bool closingAllLayers)
		{
			base.OnClose(closingAllLayers);

			// black screen
			Engine.Gui.API.LayerManager.CloseLayer("BlackScreen");
		}
	}
}
