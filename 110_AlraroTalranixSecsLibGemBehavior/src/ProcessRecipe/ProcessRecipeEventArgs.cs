/*
 * Event data for recipe actions raised by ProcessRecipeManagement, carrying the recipe name, the
 * action and, for load inquiries, the byte length the host announced.
 */
using System;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.ProcessRecipe
{
    public class ProcessRecipeEventArgs : SerializeEventArgs
    {
        public string RecipeName { get; private set; }
        public int Length { get; private set; }
        public ProcessRecipeEventType Action { get; private set; }
        public Data.ProcessProgramGrantStatus LoadInquireResult { get; set; }

        public ProcessRecipeEventArgs()
        {

        }

        public ProcessRecipeEventArgs(string name, ProcessRecipeEventType action)
        {
            RecipeName = name;
            Action = action;
            // Length stays 0 for actions that carry no size, such as Download.
            Length = 0;
            // A LoadInquire handler overwrites this; if none does, SendsLength is what the grant
            // reply carries.
            LoadInquireResult = Data.ProcessProgramGrantStatus.SendsLength;
        }

        public ProcessRecipeEventArgs(string name, int length, ProcessRecipeEventType action)
        {
            RecipeName = name;
            Action = action;
            Length = length;
            LoadInquireResult = Data.ProcessProgramGrantStatus.SendsLength;
        }
    }
}
