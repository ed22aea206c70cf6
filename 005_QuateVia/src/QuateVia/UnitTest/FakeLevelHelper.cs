/*
 * Builds random word trials for tests. Each trial holds one target and five other lowercase words,
 * each six letters long and drawn from a 29-letter alphabet. A fixed seed, 0 by default, gives the
 * same words in the same order on every run.
 */
using System;
using System.Text;
using QuateVia.adaptation;

namespace QuateVia.UnitTest
{
    public class FakeLevelHelper
    {
        System.Random random;

        private const string _chars = "abcdefghijklmnopqrstuvwxyzåäö";

        public FakeLevelHelper(int seed = 0)
        {
            random = new System.Random(seed);
        }
        
        public Trial CreateFakeTrial()
        {
            Trial trial = new Trial();

            trial.ItemCase = ItemCase.LowerCase;
            trial.contentType = ContentType.Words;

            string itemName = GetRandomItemName();

            TrialItem targetItem = new TrialItem(itemName, itemName, null);
            targetItem.isTarget = true;
            
            trial.AddItem(targetItem);

            // Five non-target items, six in total with the target. Names are not checked for
            // uniqueness, so an item can repeat the target or another item.
            int numberOfItems = 5;
            
            for (int itemIndex = 0; itemIndex < numberOfItems; itemIndex++)
            {
                itemName = GetRandomItemName();

                TrialItem item = new TrialItem(itemName, itemName, null);

                trial.AddItem(item);
            }

            return trial;
        }

        string GetRandomItemName()
        {
            StringBuilder sb = new StringBuilder();
            const int length = 6;
            // Random.Next excludes its upper bound, so indexes 0 to 28 cover every letter of
            // _chars.
            for (int itemLetterIndex = 0; itemLetterIndex < length; itemLetterIndex++)
            {
                // Select one of the characters
                sb.Append(_chars[random.Next(0, _chars.Length)]);
            }

            return sb.ToString();
        }
    }
}
