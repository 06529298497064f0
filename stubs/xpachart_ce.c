/* Stand-in for the native library xpachart_ce.dll and the HART analog-input modules it drives:
 * a module with 8 channels in each slot (iAddr 256..263), in memory. There is no wire, so bComPort,
 * iCheckSum and wTimeout go unused. stub_SetInput stands for the sensor on a channel's loop. */
#include <string.h>
#include <time.h>

#define NOERR 0
#define timeout_er -1
#define para_mismatch_er -98
#define PORT void *bComPort, short iAddr
#define WIRE short iCheckSum, ushort wTimeout

typedef unsigned char byte;
typedef unsigned short ushort;

typedef struct
{
    byte preamble, delimeter, addr[5], cmd, data[255];
    ushort SdataLen;
} HTSendFrame;

typedef struct
{
    byte preamble, delimeter, addr[5], cmd, data[255];
    ushort Rdatalen, response_code;
} HTRecvFrame;

typedef struct
{
    float input[8], zero[8], full[8], high[8], low[8];
    byte wdtEnabled, wdtTimes;
    ushort wdtStatus;
    double lastCall;
    HTSendFrame sent[8];
    byte pending[8];
} Module;

static Module modules[8];
/* The result of the last call(). */
static int result;

/* Every channel starts uncalibrated: zero at 0 mA, full at 20 mA. */
__attribute__((constructor)) static void start(void)
{
    for (int i = 0; i < 64; i++)
        modules[i / 8].full[i % 8] = 20;
}

static Module *slot(short iAddr)
{
    return iAddr >= 256 && iAddr <= 263 ? &modules[iAddr - 256] : NULL;
}

/* A host call to a module's channel: it feeds the watchdog, which trips when the call is late.
 * Gives the module, or NULL with the error in result. */
static Module *call(short iAddr, int ch)
{
    Module *m = slot(iAddr);
    struct timespec t;
    double now;
    result = !m ? timeout_er : ch > 7 ? para_mismatch_er : NOERR;
    if (!m)
        return NULL;
    clock_gettime(CLOCK_MONOTONIC, &t);
    now = t.tv_sec + t.tv_nsec / 1e9;
    if (m->wdtEnabled && m->lastCall && now - m->lastCall > m->wdtTimes / 10.0)
        m->wdtStatus = 1;
    m->lastCall = now;
    return result ? NULL : m;
}

static float reading(Module *m, int ch)
{
    return (m->input[ch] - m->zero[ch]) * 20 / (m->full[ch] - m->zero[ch]);
}

static ushort hex(float mA)
{
    return mA <= 0 ? 0 : mA >= 20 ? 0xFFFF : (ushort)(mA * 0xFFFF / 20 + 0.5f);
}

/* The high (HLState 1) or low (0) record, or NULL with the error in result. */
static float *record(Module *m, byte HLState)
{
    if (!m)
        return NULL;
    if (HLState > 1)
        result = para_mismatch_er;
    return HLState == 1 ? m->high : HLState == 0 ? m->low : NULL;
}

void stub_SetInput(short iAddr, byte ch, float mA)
{
    Module *m = slot(iAddr);
    float value;
    if (!m || ch > 7)
        return;
    m->input[ch] = mA;
    value = reading(m, ch);
    if (value > m->high[ch])
        m->high[ch] = value;
    if (value < m->low[ch])
        m->low[ch] = value;
}

int hart_GetModuleName(PORT, char *InBuf, WIRE)
{
    if (call(iAddr, 0))
        strcpy(InBuf, "HART AI 8CH");
    return result;
}

int hart_GetFwVersion(PORT, char *InBuf, WIRE)
{
    if (call(iAddr, 0))
        strcpy(InBuf, "1.00");
    return result;
}

int hart_GetLibVer(void)
{
    return 100;
}

int hart_Send(PORT, HTSendFrame *HTFrame, byte ch, WIRE)
{
    Module *m = call(iAddr, ch);
    if (!m)
        return result;
    if (HTFrame->SdataLen > 255)
        return para_mismatch_er;
    m->sent[ch] = *HTFrame;
    m->pending[ch] = 1;
    return NOERR;
}

int hart_Recv(PORT, HTRecvFrame *HTFrame, byte ch, WIRE)
{
    Module *m = call(iAddr, ch);
    HTSendFrame *sent;
    if (!m)
        return result;
    if (!m->pending[ch])
        return timeout_er;
    m->pending[ch] = 0;
    sent = &m->sent[ch];
    HTFrame->preamble = sent->preamble;
    HTFrame->delimeter = sent->delimeter | 0x04;
    memcpy(HTFrame->addr, sent->addr, 5);
    HTFrame->cmd = sent->cmd;
    memcpy(HTFrame->data, sent->data, sent->SdataLen);
    HTFrame->Rdatalen = sent->SdataLen;
    HTFrame->response_code = 0;
    return NOERR;
}

int hart_GetWDTStatus(PORT, ushort *status, WIRE)
{
    Module *m = call(iAddr, 0);
    if (m)
        *status = m->wdtStatus;
    return result;
}

int hart_RstWDTStatus(PORT, WIRE)
{
    Module *m = call(iAddr, 0);
    if (m)
        m->wdtStatus = 0;
    return result;
}

int hart_GetWDTConfig(PORT, byte *Enwdt, byte *times, WIRE)
{
    Module *m = call(iAddr, 0);
    if (m)
    {
        *Enwdt = m->wdtEnabled;
        *times = m->wdtTimes;
    }
    return result;
}

int hart_SetWDTConfig(PORT, byte Enwdt, byte times, WIRE)
{
    Module *m = call(iAddr, 0);
    if (m)
    {
        m->wdtEnabled = Enwdt;
        m->wdtTimes = times;
    }
    return result;
}

int hart_SetZeroCal(PORT, byte ch, WIRE)
{
    Module *m = call(iAddr, ch);
    if (m)
        m->zero[ch] = m->input[ch];
    return result;
}

int hart_SetFullCal(PORT, byte ch, WIRE)
{
    Module *m = call(iAddr, ch);
    if (m)
        m->full[ch] = m->input[ch];
    return result;
}

int hart_ClrChHLVal(PORT, byte HLState, byte ch, WIRE)
{
    Module *m = call(iAddr, ch);
    float *values = record(m, HLState);
    if (values)
        values[ch] = reading(m, ch);
    return result;
}

int hart_ReadChHLfVal(PORT, byte HLState, byte ch, float *fVal, WIRE)
{
    float *values = record(call(iAddr, ch), HLState);
    if (values)
        *fVal = values[ch];
    return result;
}

int hart_ReadChHLhVal(PORT, byte HLState, byte ch, ushort *hVal, WIRE)
{
    float fVal;
    if (!hart_ReadChHLfVal(bComPort, iAddr, HLState, ch, &fVal, iCheckSum, wTimeout))
        *hVal = hex(fVal);
    return result;
}

int hart_ReadChfVal(PORT, byte ch, float *fVal, WIRE)
{
    Module *m = call(iAddr, ch);
    if (m)
        *fVal = reading(m, ch);
    return result;
}

int hart_ReadChhVal(PORT, byte ch, ushort *hVal, WIRE)
{
    float fVal;
    if (!hart_ReadChfVal(bComPort, iAddr, ch, &fVal, iCheckSum, wTimeout))
        *hVal = hex(fVal);
    return result;
}

/* The all-channel calls stop at the first channel that fails. */
int hart_ClrAllChHLVal(PORT, byte HLState, WIRE)
{
    for (int ch = 0; ch < 8 && !hart_ClrChHLVal(bComPort, iAddr, HLState, ch, iCheckSum, wTimeout); ch++)
        ;
    return result;
}

int hart_ReadAllChHLfVal(PORT, byte HLState, float *fVal, WIRE)
{
    for (int ch = 0; ch < 8 && !hart_ReadChHLfVal(bComPort, iAddr, HLState, ch, &fVal[ch], iCheckSum, wTimeout); ch++)
        ;
    return result;
}

int hart_ReadAllChHLhVal(PORT, byte HLState, ushort *hVal, WIRE)
{
    for (int ch = 0; ch < 8 && !hart_ReadChHLhVal(bComPort, iAddr, HLState, ch, &hVal[ch], iCheckSum, wTimeout); ch++)
        ;
    return result;
}

int hart_ReadAllfVal(PORT, float *fVal, WIRE)
{
    for (int ch = 0; ch < 8 && !hart_ReadChfVal(bComPort, iAddr, ch, &fVal[ch], iCheckSum, wTimeout); ch++)
        ;
    return result;
}

int hart_ReadAllhVal(PORT, ushort *hVal, WIRE)
{
    for (int ch = 0; ch < 8 && !hart_ReadChhVal(bComPort, iAddr, ch, &hVal[ch], iCheckSum, wTimeout); ch++)
        ;
    return result;
}
