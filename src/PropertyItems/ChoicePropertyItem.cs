/*
 * Keeps one selected Choice out of a fixed set, starting at the default; every assignment to
 * Value, including the constructor's, is checked against Choices, so the selection is always a
 * member.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi.PropertyItems
{
    public class ChoicePropertyItem : PropertyItem
    {
        public ChoicePropertyItem(string identifier, IEnumerable<Choice> choices, Choice defaultChoice)
            : base(identifier)
        {
            if (choices == null)
            {
                throw new ArgumentNullException("choices");
            }
            if (defaultChoice == null)
            {
                throw new ArgumentNullException("defaultChoice");
            }

            Choices = new ChoiceReadOnlyCollection<Choice>(choices.ToList());
            DefaultChoice = defaultChoice;
            // Goes through the setter, so a default that is not among the choices throws
            // ArgumentOutOfRangeException here.
            Value = DefaultChoice;
        }

        private Choice value;
        public Choice Value
        {
            get { return value; }
            set
            {
                if (!Choices.Contains(value))
                {
                    // The message lists every valid choice through each Choice's ToString, joined
                    // by commas.
                    var errorMessage = "Attempt to set invalid choice for " + Identifier + 
                        ".  Valid choices are: " + string.Join(",", Choices);
                    throw new ArgumentOutOfRangeException("value", errorMessage);
                }
                this.value = value;
            }
        }

        public ChoiceReadOnlyCollection<Choice> Choices { get; private set; }

        public Choice DefaultChoice { get; private set; }
        
        public override PropertyItem Clone()
        {
            // The constructor copies Choices again with ToList, and the current selection is
            // reapplied through the validating setter.
            return new ChoicePropertyItem(Identifier, Choices, DefaultChoice) { Value = Value };
        }
    }
}
