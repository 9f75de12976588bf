/* Stand-in for Windows System Restore's srclient.dll: SRSetRestorePointW hands out increasing
 * sequence numbers and appends one line a call (event type, sequence number, description) to
 * restorepoints.log in the working folder, instead of snapshotting the system. */
#include <stdint.h>
#include <stdio.h>

#define BEGIN_SYSTEM_CHANGE 100

#pragma pack(push, 1)
typedef struct
{
    int32_t dwEventType;
    int32_t dwRestorePtType;
    int64_t llSequenceNumber;
    uint16_t szDescription[256];
} RESTOREPOINTINFOW;

typedef struct
{
    int32_t nStatus;
    int64_t llSequenceNumber;
} STATEMGRSTATUS;
#pragma pack(pop)

static int64_t lastSequenceNumber = 0;

int SRSetRestorePointW(const RESTOREPOINTINFOW *info, STATEMGRSTATUS *status)
{
    int64_t sequenceNumber = info->dwEventType == BEGIN_SYSTEM_CHANGE ? ++lastSequenceNumber : info->llSequenceNumber;
    FILE *log = fopen("restorepoints.log", "a");
    if (log == NULL)
    {
        status->nStatus = 1;
        return 0;
    }
    fprintf(log, "%d %lld ", info->dwEventType, (long long)sequenceNumber);
    for (int i = 0; i < 256 && info->szDescription[i] != 0; i++)
    {
        fputc(info->szDescription[i] < 128 ? info->szDescription[i] : '?', log);
    }
    fputc('\n', log);
    fclose(log);
    status->nStatus = 0;
    status->llSequenceNumber = sequenceNumber;
    return 1;
}
