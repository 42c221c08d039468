/*
 * Defines a closed set of two mode choices, One and Two, each with a fixed identifier. The private
 * constructor stops other instances from being made, and AllChoices returns the prebuilt read-only
 * collection.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
    public class AfsModeChoice : PredefinedChoice<AfsModeChoice>
    {
        public static readonly AfsModeChoice One = new AfsModeChoice("AfsMode.One");
        public static readonly AfsModeChoice Two = new AfsModeChoice("AfsMode.Two");

        private AfsModeChoice(string choiceIdentifier)
            : base(choiceIdentifier)
        { }
        public static ChoiceReadOnlyCollection<AfsModeChoice> AllChoices 
        { 
            get 
            {
                return AllChoicesImpl;
            } 
        }
        static AfsModeChoice() {
            
            // One and Two are already assigned here, because static field initializers run before
            // the static constructor body.
            AllChoicesImpl = new ChoiceReadOnlyCollection<AfsModeChoice>(new AfsModeChoice[]{ One, Two });
        }
    }
}
