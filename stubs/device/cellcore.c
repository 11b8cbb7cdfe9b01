/* Stand-in for the device's phone library cellcore.dll (built as libcellcore.so): the dialler
   prints the number it would call. */
#include <stdio.h>

int tapiRequestMakeCall(const char *address, const char *appName, const char *calledParty, const char *comment)
{
    printf("Calling %s\n", address ? address : "");
    fflush(stdout);
    return 0;
}
