// The namespace that UserDataHolder imports; none of the game's classes used by these files lives
// in it, so it is declared empty.
namespace Assets.Sources.Sheets.GUI
{
}
