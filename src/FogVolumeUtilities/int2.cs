/*
 * A plain pair of integers, x and y, set by the constructor.
 */
namespace FogVolumeUtilities
{
    public struct int2
    {
        public int x;
        public int y;

        public int2( int x, int y )
        {
            this.x = x;
            this.y = y;
        }
    }
}
