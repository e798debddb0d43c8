/*
 * Stand-in for PTXR_LCD.dll, the driver of the robot's four-line LCD and six buttons; built as a
 * shared object under that file name so that the program's DllImport finds it beside VelbeVio.exe.
 * Each line written is printed as "LCD line N: text" on standard output; backlight and contrast as
 * "LCD backlight V" and "LCD contrast V". The boot screen is kept in the file PTXR_LCD.boot in the
 * working folder, as the panel keeps it over a power cycle. Buttons are read from standard input,
 * one number a line: 1 Up, 2 Down, 3 Left, 4 Right, 5 Enter, 6 X. Every call returns 0 (success).
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define BOOT_FILE "PTXR_LCD.boot"

typedef unsigned int (*ButtonCallback)(int nButtonPressed, int nButtonReleased);

static char g_sLines[4][21];
static ButtonCallback g_Callback;

static void show_line(unsigned int nLine, const char *sText)
{
    snprintf(g_sLines[nLine - 1], sizeof(g_sLines[0]), "%s", sText);
    printf("LCD line %u: %s\n", nLine, sText);
    fflush(stdout);
}

unsigned int LCD_Init(void) { return 0; }

unsigned int LCD_Ping(void) { return 0; }

unsigned int LCD_WriteLine(const char *sText, unsigned int nLine)
{
    if (nLine >= 1 && nLine <= 4)
        show_line(nLine, sText ? sText : "");
    return 0;
}

unsigned int LCD_GetLine(char *sBuffer, unsigned int nLine)
{
    strcpy(sBuffer, (nLine >= 1 && nLine <= 4) ? g_sLines[nLine - 1] : "");
    return 0;
}

unsigned int LCD_SetBackLight(unsigned int nValue)
{
    printf("LCD backlight %u\n", nValue);
    fflush(stdout);
    return 0;
}

unsigned int LCD_SetContrast(unsigned int nValue)
{
    printf("LCD contrast %u\n", nValue);
    fflush(stdout);
    return 0;
}

unsigned int LCD_SetSpecialCharacter(unsigned int nFontNum, const unsigned char *pCharData)
{
    return 0;
}

unsigned int LCD_StoreAsBootState(void)
{
    FILE *file = fopen(BOOT_FILE, "w");
    if (file != NULL)
    {
        for (int i = 0; i < 4; i++)
            fprintf(file, "%s\n", g_sLines[i]);
        fclose(file);
    }
    return 0;
}

/* The panel restarts and shows its stored boot screen, blank when none is stored. */
unsigned int LCD_Reset(void)
{
    char sLine[64];
    FILE *file = fopen(BOOT_FILE, "r");
    for (unsigned int nLine = 1; nLine <= 4; nLine++)
    {
        if (file == NULL || fgets(sLine, sizeof(sLine), file) == NULL)
            sLine[0] = '\0';
        sLine[strcspn(sLine, "\n")] = '\0';
        show_line(nLine, sLine);
    }
    if (file != NULL)
        fclose(file);
    return 0;
}

unsigned int LCD_SetButtonCallback(ButtonCallback callback)
{
    g_Callback = callback;
    return 0;
}

static void *monitor_buttons(void *unused)
{
    char sLine[64];
    while (fgets(sLine, sizeof(sLine), stdin) != NULL)
    {
        int nButton = atoi(sLine);
        if (nButton >= 1 && nButton <= 6 && g_Callback != NULL)
            g_Callback(nButton, 0);
    }
    return NULL;
}

unsigned int LCD_StartButtonMonitor(unsigned int nFrequency)
{
    pthread_t thread;
    if (pthread_create(&thread, NULL, monitor_buttons, NULL) == 0)
        pthread_detach(thread);
    return 0;
}
