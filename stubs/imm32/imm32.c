/* Stand-in for Windows' IME API (Imm32.dll): one input context that holds the composition
   string, the result string and their readings. The IME's side sets them through
   ImmSetCompositionStringA and completes them through ImmNotifyIME; ImmGetCompositionStringA
   reads them back as the real API does (byte lengths, no terminator). */
#include <string.h>

#define GCS_COMPREADSTR 0x1
#define GCS_COMPSTR 0x8
#define GCS_RESULTREADSTR 0x200
#define GCS_RESULTSTR 0x800
#define SCS_SETSTR (GCS_COMPREADSTR | GCS_COMPSTR)
#define NI_COMPOSITIONSTR 0x15
#define CPS_COMPLETE 0x1
#define IMM_ERROR_GENERAL (-2)

#define SIZE 1024

static char comp[SIZE], compRead[SIZE], result[SIZE], resultRead[SIZE];

static void set(char *dest, const char *src, unsigned len)
{
    if (!src) len = 0;
    if (len >= SIZE) len = SIZE - 1;
    if (len) memcpy(dest, src, len);
    dest[len] = 0;
}

int ImmGetContext(void *hWnd) { return 1; }

int ImmReleaseContext(void *hWnd, int hIMC) { return 1; }

int ImmSetCompositionStringA(int hIMC, unsigned index, const void *lpComp, unsigned compLen,
                             const void *lpRead, unsigned readLen)
{
    if (index != SCS_SETSTR) return 0;
    set(comp, lpComp, compLen);
    set(compRead, lpRead, readLen);
    return 1;
}

int ImmNotifyIME(int hIMC, unsigned action, unsigned index, unsigned value)
{
    if (action != NI_COMPOSITIONSTR || index != CPS_COMPLETE) return 0;
    strcpy(result, comp);
    strcpy(resultRead, compRead);
    comp[0] = compRead[0] = 0;
    return 1;
}

int ImmGetCompositionStringA(int hIMC, unsigned index, char *buf, unsigned bufLen)
{
    const char *s = index == GCS_COMPSTR ? comp : index == GCS_COMPREADSTR ? compRead
                  : index == GCS_RESULTSTR ? result : index == GCS_RESULTREADSTR ? resultRead : 0;
    if (!s) return IMM_ERROR_GENERAL;
    unsigned len = strlen(s);
    if (bufLen == 0) return len;
    if (len > bufLen) len = bufLen;
    memcpy(buf, s, len);
    return len;
}
