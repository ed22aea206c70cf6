/*
 * Base for cards used during a trial game. It finds the trial game module lazily, exposes that
 * module's adaptation, and only allows use while the current level allows cards and has no strict
 * level timeout. The INGAME category makes Card.Use require an inventory entry.
 */
using QuateVia.adaptation;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia
{
    namespace ingame
    {
        public abstract class TrialCardBehaviour : BaseCardBehaviour
        {
            private BaseTrialGame _gameModule;

            public BaseTrialGame gameModule
            {
                get
                {
                    // Stays null while no module is found, so the search repeats on each access.
                    if (_gameModule == null)
                    {
                        _gameModule = GameModule.FindModule<BaseTrialGame>();
                    }
                    return _gameModule;
                }
            }

            public AdaptationBase Adaptation
            {
                get
                {
                    // Unity's object-to-bool check also treats a destroyed module as missing.
                    if (!gameModule)
                    {
                        return null;
                    }
                    return gameModule.adaptation;
                }
            }

            public override bool CanUse()
            {
                // Use is refused when there is no module, when cards are disabled for the level,
                // or when the level has a strict timeout.
                if (gameModule == null || !gameModule.currentLevel.settings.AllowCards)
                {
                    return false;
                }
                else if (gameModule.currentLevel.settings.passSettings.strictLevelTimeOut)
                {
                    return false;
                }
                return true;
            }
            public override CardCategory GetCategory()
            {
                return CardCategory.INGAME;
            }
        }
    }
}
