/*
 * Update manager that calls Update on each subscribed object in list order and drops null
 * subscribers, then runs the base update logic.
 */
using System;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;

namespace DeRail_2D.Components.Update
{
    public class BasicUpdateManager : UpdateManager
    {
        public BasicUpdateManager(DeRailGame game, string name)
            : base(game, name)
        { }

        public BasicUpdateManager(DeRailGame game)
            : base(game, "BasicUpdateManager")
        { }

        protected override void UpdateLogic(float deltaTime)
        {
            foreach (DeRailObject obj in Subscribers)
            {
                if (obj != null) obj.Update(deltaTime);
                else
                {
                    // A null entry is unsubscribed through the active game state's ObjectManager
                    // when one exists; if that call returns false, this manager's own Unsubscribe
                    // is used instead.
                    if (GameState.AnyoneActive)
                    {
                        if (!GameState.Current.ObjectManager.UnsubscribeFromUpdate(obj)) Unsubscribe(obj);
                    }
                    else
                    {
                        Unsubscribe(obj);
                    }
                }
            }
            base.UpdateLogic(deltaTime);
        }
    }
}
