/*
 * Stand-in for winspool.Drv, the Windows print spooler, through which the program talks to the
 * robot's printer; built as a shared object under that file name. Every call succeeds. The bytes
 * sent to the printer are printed on standard output as "printer: 27 4 156 0 0 0 0 187". A status
 * read gives a block whose byte 70 is the first character of the file winspool.status in the
 * working folder, or 'I' (idle) without that file, and prints "printer status: I".
 */
#include <stdio.h>
#include <string.h>

int OpenPrinterA(const char *sPrinter, void **hPrinter, void *pDefaults)
{
    *hPrinter = (void *)1;
    return 1;
}

int ClosePrinter(void *hPrinter) { return 1; }

int StartDocPrinterA(void *hPrinter, int nLevel, void *pDocInfo) { return 1; }

int EndDocPrinter(void *hPrinter) { return 1; }

int StartPagePrinter(void *hPrinter) { return 1; }

int EndPagePrinter(void *hPrinter) { return 1; }

int WritePrinter(void *hPrinter, const unsigned char *pBytes, int nCount, int *pWritten)
{
    char sLine[1024] = "printer:";
    for (int i = 0; i < nCount && strlen(sLine) < sizeof(sLine) - 8; i++)
        sprintf(sLine + strlen(sLine), " %u", pBytes[i]);
    puts(sLine);
    fflush(stdout);
    *pWritten = nCount;
    return 1;
}

int SetPrinterData(void *hPrinter, const char *sValueName, int nType, unsigned char *pData, int nSize)
{
    return 0;
}

int GetPrinterData(void *hPrinter, const char *sValueName, int *pType, unsigned char *pData, int nSize, int *pNeeded)
{
    char cState = 'I';
    FILE *pFile = fopen("winspool.status", "r");
    if (pFile != NULL)
    {
        cState = (char)fgetc(pFile);
        fclose(pFile);
    }
    printf("printer status: %c\n", cState);
    fflush(stdout);
    memset(pData, 0, nSize);
    if (nSize > 70)
        pData[70] = cState;
    *pNeeded = nSize;
    return 0;
}
