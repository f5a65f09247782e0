/*
 * Holds the add-in's single MainRibbon, created with the collection.
 */
namespace TalvaVex
{
    internal class ThisRibbonCollection
    {
        internal MainRibbon MainRibbon { get; } = new MainRibbon();
    }
}
