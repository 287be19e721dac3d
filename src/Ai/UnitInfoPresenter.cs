/*
 * Draws a debug box over each AI agent of one team, showing the multi-line text from the agent's
 * ToString. Init fetches the team's agent collection, which DrawDebugUi then walks. Drawing only
 * happens while debug info is enabled and the game is in combat, and it uses GUI.Box, so it has to
 * run during a GUI pass.
 */
using System;
using System.Linq;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
    public class UnitInfoPresenter : ITeamService
    {
        private IUnitAiCollection _unitAiCollection;
        
        public void Init(IServiceLocator locator, IgTeam t, bool _afterDeserialize)
        {
            _unitAiCollection = locator.FindTeamService<IUnitAiCollection>(t);
        }

        public void DrawDebugUi()
        {
            if(!AiSettings.Instance.ShowDebugInfo) return;
            if (!IgGame.isInstantiated || IgGame.i.gameState != IgGameState.COMBAT) return;

            foreach (var unit in _unitAiCollection.Agents)
            {
                ShowUnitInfo(unit);
            }
        }

        private void ShowUnitInfo(IUnitAi unit)
        {
            Camera cam = IgCamera.getCamera;
            if(cam == null) return;

            var fullText = unit.ToString();

            var lines = fullText.Split(new [] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);

            // The box size is estimated at 20 px per line and 8 px per character of the longest
            // line, so 3 lines with a longest line of 25 characters give a box 200 wide and 60
            // high.
            int height = lines.Length*20;
            int width = lines.Select(s => s.Length).Max()*8;

            var pos02 = cam.WorldToScreenPoint(unit.Unit.Position);
            // WorldToScreenPoint measures y from the bottom, while GUI rects measure it from the
            // top. So y is flipped and the height is subtracted, which puts the bottom edge of the
            // box at the unit's screen position.
            var rect02 = new Rect(pos02.x, Screen.height - pos02.y - height, width, height);

            GUI.Box(rect02, fullText);
        }
    }

}
