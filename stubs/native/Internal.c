/* Stand-in for the iOS natives the game imports from "__Internal": the App Store plugin, the Game
 * Center overlays and the Crystal UI. Built into lib__Internal.so beside each program that runs the
 * game. The store answers every buy as failed and every restore as nothing restored, through the
 * engine's message to the object that holds InAppPurchaseIOS (the first scene's "Core" object). */
#include <stdio.h>

typedef void (*SendMessageFn)(const char *object, const char *method, const char *message);

static SendMessageFn sendMessage = NULL;
static int crystalActive = 0;

/* The engine hands its UnitySendMessage at start-up. */
void UnityRegisterSendMessage(SendMessageFn fn)
{
    sendMessage = fn;
}

static void storeAnswer(const char *method, const char *message)
{
    if (sendMessage != NULL)
        sendMessage("Core", method, message);
}

void _init(const char **productIdentifiers, int count)
{
    printf("Store: %d products asked, no prices sent\n", count);
    fflush(stdout);
}

void _storeBuy(const char *productId)
{
    printf("Store: buy %s\n", productId);
    fflush(stdout);
    storeAnswer("Failed", "Cannot connect to the App Store");
}

void _storeRestore(void)
{
    printf("Store: restore\n");
    fflush(stdout);
    storeAnswer("OnRestore", "");
}

void _storeClose(void)
{
}

void ShowLeaderboardUI(const char *leaderboardId, int hideCrystal)
{
    printf("Game Center: leaderboard overlay opened '%s'\n", leaderboardId);
    fflush(stdout);
}

void ShowAchievementUI(int hideCrystal)
{
    printf("Game Center: achievements overlay opened\n");
    fflush(stdout);
}

void activateCrystalUI(void)
{
    crystalActive = 1;
}

void deactivateCrystalUI(void)
{
    crystalActive = 0;
}

int isCrystalUIActive(void)
{
    return crystalActive;
}
