/*
 * Base for commands that supply a command id and unrounded decimal DSP words.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
	internal abstract class EzairoCasSubmitUnroundedCommand
	{
		public abstract int GetCommandId();
		public abstract IEnumerable<decimal> CreateUnroundedDspWords();
	}
}
