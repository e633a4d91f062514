/*
 * Traffic categories with explicit values 0 to 6, where Normal is the default.
 */
namespace Minolin.Talrilia.Face.IPC
{
    public enum TrafficType
    {
        Normal = 0,
        Enter = 1,
        Exit = 2,
        Mission = 3,
        Vacation = 4,
        ServiceDelay = 5,
        Custom = 6
    }
}
