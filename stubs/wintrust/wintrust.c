/* A stand-in for Windows' WinVerifyTrust (wintrust.dll), used when running off Windows under Mono,
 * which loads it as libWintrust.so from beside Setup.exe. A file is trusted (0) only when
 * `osslsigncode verify` accepts its Authenticode signature against the CA file named by the
 * environment variable WINTRUST_CA_FILE, else the system bundle.
 * Build: gcc -shared -fPIC -o libWintrust.so wintrust.c */
#include <errno.h>
#include <fcntl.h>
#include <spawn.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/wait.h>

/* Every refusal is this generic trust failure: callers only tell 0 from the rest. */
#define TRUST_E_FAIL 0x800B010Bu

extern char **environ;

/* Off Windows, Mono marshals the LPTStr path as UTF-8. */
typedef struct
{
    uint32_t cbStruct;
    const char *pcwszFilePath;
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

/* Only the fields up to pFile are read. */
typedef struct
{
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
} WINTRUST_DATA;

/* osslsigncode's output is dropped; its exit code decides. */
uint32_t WinVerifyTrust(void *hwnd, void *action, WINTRUST_DATA *data)
{
    const char *ca = getenv("WINTRUST_CA_FILE");
    char *argv[] = { "osslsigncode", "verify", "-CAfile", (char *)(ca && *ca ? ca : "/etc/ssl/certs/ca-certificates.crt"),
        "-in", (char *)data->pFile->pcwszFilePath, NULL };
    int status = -1;
    pid_t pid;
    posix_spawn_file_actions_t fa;

    posix_spawn_file_actions_init(&fa);
    posix_spawn_file_actions_addopen(&fa, 1, "/dev/null", O_WRONLY, 0);
    posix_spawn_file_actions_adddup2(&fa, 1, 2);
    if (posix_spawnp(&pid, "osslsigncode", &fa, NULL, argv, environ) != 0)
        pid = -1;
    posix_spawn_file_actions_destroy(&fa);
    if (pid > 0)
        while (waitpid(pid, &status, 0) < 0 && errno == EINTR)
            ;
    return pid > 0 && WIFEXITED(status) && WEXITSTATUS(status) == 0 ? 0 : TRUST_E_FAIL;
}
