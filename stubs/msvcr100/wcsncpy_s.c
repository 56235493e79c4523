/* Stand-in for MSVCR100.dll, the Windows C runtime that this machine lacks: only wcsncpy_s,
 * which 003's copyString calls. Chars are 2 bytes, as on Windows. Like the real function it
 * answers 0 once it has copied and terminated, and EINVAL or ERANGE, leaving an empty
 * destination where there is one, when it can't. */
#include <errno.h>
#include <stdint.h>

int wcsncpy_s(uint16_t *dest, uint32_t size, const uint16_t *src, uint32_t count)
{
    uint32_t n = 0;
    if (dest == 0 || size == 0)
        return EINVAL;
    if (src == 0) {
        dest[0] = 0;
        return EINVAL;
    }
    while (n < count && src[n] != 0)
        n++;
    if (n >= size) {
        dest[0] = 0;
        return ERANGE;
    }
    for (uint32_t i = 0; i < n; i++)
        dest[i] = src[i];
    dest[n] = 0;
    return 0;
}
