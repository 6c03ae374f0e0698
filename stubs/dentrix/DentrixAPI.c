/* Stand-in for Dentrix's API DLL (Dentrix.API.dll), built into libDentrix.API.so for Mono.
   It registers any key file and hands out an ODBC connection string for the stand-in
   Dentrix database in PostgreSQL (dentrix.sql), with the user and password it is given.
   DENTRIX_PGPORT picks the port (default 5432). */
#include <stdio.h>
#include <stdlib.h>

int DENTRIXAPI_RegisterUser(const char *keyFilePath) {
    return keyFilePath == NULL;
}

void DENTRIXAPI_GetConnectionString(const char *user, const char *password, char *connectionString, int size) {
    const char *port = getenv("DENTRIX_PGPORT");
    snprintf(connectionString, size,
             "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=%s;Database=dentrix;Uid=%s;Pwd=%s;",
             port ? port : "5432", user, password);
}
