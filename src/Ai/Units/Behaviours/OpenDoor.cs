/*
 * Opens the door that perception picks. The unit walks to the nearest cell from which the door can
 * be opened, and issues the open action once it stands on that cell.
 */
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.Ai.Services;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [SaveGameSerialize]
    public class OpenDoor : AbstractBehaviour, IServiceCreator
    {
        public override BehaviourType BehaviourType { get { return BehaviourType.OpenDoor; } }

        [DoNotSerialize] protected IPathBuilder _pathBuilder;

        public override void Init(IServiceLocator locator)
        {
            base.Init(locator);
            _pathBuilder = locator.FindService<IPathBuilder>();
        }

        public override IAiAction SelectAction()
        {
            IUnit unit = UnitAi.Unit;
            IgDoor door = UnitAi.Perception.GetDoorToOpen();
            if (door == null || !door.isClosed)
            {
                return null;
            }

            // An invalid coordinate means there is no cell to open the door from, so nothing is
            // done.
            IgCoord doorCoord = IgGame.i.FindNearestOpenDoorCell(unit.Coord, door);
            if (!doorCoord.isValid)
            {
                return null;
            }

            if (doorCoord == unit.Coord)
            {
                return ActionFactory.CreateOpenDoorAction(unit, door);
            }

            // Not yet on the cell, so head for its centre; a later call returns the open action
            // once doorCoord equals the unit's coordinate.
            return ActionFactory.CreateMoveAction(unit, IgGrid.i.CalcCellCenter(doorCoord));
        }
    }
}
