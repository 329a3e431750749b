using ValleVik.Common;

namespace ValleVik.Image.MicroPET
{
}
