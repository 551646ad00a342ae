/* Stand-in for HUNERF.dll, the card encoder's driver, which can't be had here: no device is
   driven. The card lying on the encoder at COM port N is the text file COM<N>.card in the working
   directory, its first line the card's number. KeyCard writes the values it is given below it. */
#include <stdio.h>

static void card_path(char *path, size_t size, int com)
{
    snprintf(path, size, "COM%d.card", com);
}

/* Returns 1 and the card's number when a card lies on the encoder, else 0. */
static int read_card_number(int com, int *number)
{
    char path[32];
    card_path(path, sizeof path, com);
    FILE *card = fopen(path, "r");
    if (!card)
        return 0;
    int found = fscanf(card, "%d", number) == 1;
    fclose(card);
    return found;
}

short ReadMessage(int Com, int nBlock, int Encrypt, int *CardNumber, int *CardType, int *PassLevel,
                  char *CardPass, char *SystemCode, char *Address, char *SDateTime)
{
    return read_card_number(Com, CardNumber) ? 0 : 1;
}

int KeyCard(int Com, int Cardno, int nBlock, int Encrypt, char *CardPass, char *SystemCode,
            char *HotelCode, char *RoomPass, char *Address, char *SDIn, char *STIn, char *SDOut,
            char *STOut, int Level_Pass, int PassMode, int AddressMode, int AddressQty, int TimeMode,
            int V8, int V16, int V24, int AlwaysOpen, int OpenBolt, int TerminateOld, int ValidTimes)
{
    int number;
    if (!read_card_number(Com, &number) || number != Cardno)
        return 1;
    char path[32];
    card_path(path, sizeof path, Com);
    FILE *card = fopen(path, "w");
    if (!card)
        return 1;
    fprintf(card, "%d\nnBlock=%d\nEncrypt=%d\nCardPass=%s\nSystemCode=%s\nHotelCode=%s\nRoomPass=%s\n"
                  "Address=%s\nSDIn=%s\nSTIn=%s\nSDOut=%s\nSTOut=%s\nLevel_Pass=%d\nPassMode=%d\n"
                  "AddressMode=%d\nAddressQty=%d\nTimeMode=%d\nV8=%d\nV16=%d\nV24=%d\nAlwaysOpen=%d\n"
                  "OpenBolt=%d\nTerminateOld=%d\nValidTimes=%d\n",
            Cardno, nBlock, Encrypt, CardPass, SystemCode, HotelCode, RoomPass, Address, SDIn, STIn,
            SDOut, STOut, Level_Pass, PassMode, AddressMode, AddressQty, TimeMode, V8, V16, V24,
            AlwaysOpen, OpenBolt, TerminateOld, ValidTimes);
    return fclose(card) == 0 ? 0 : 1;
}
