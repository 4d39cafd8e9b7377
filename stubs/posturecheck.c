/* Stand-in for the native posture engine, PostureCheck64.dll and PostureCheckARM64.dll.
 * The device inspection itself is not rebuilt: each export reports through the log callback
 * and answers malloc'd UTF-8 JSON computed from the request and this machine, with its own
 * elapsed time under "metrics". */
#include <stdio.h>
#include <time.h>
#include <unistd.h>
#include <sys/utsname.h>
#include <cjson/cJSON.h>

typedef void (*LogCallback)(int level, const char *message);

static double now_ms(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return now.tv_sec * 1000.0 + now.tv_nsec / 1e6;
}

/* Adds the elapsed milliseconds and prints the reply; the caller frees the text. */
static char *finish(cJSON *reply, double start)
{
    cJSON *metrics = cJSON_AddObjectToObject(reply, "metrics");
    char *text;
    cJSON_AddNumberToObject(metrics, "total_ms", (long)(now_ms() - start));
    text = cJSON_PrintUnformatted(reply);
    cJSON_Delete(reply);
    return text;
}

char *Check(const char *policy, LogCallback log)
{
    double start = now_ms();
    cJSON *reply = cJSON_CreateObject(), *request = cJSON_Parse(policy), *device;
    struct utsname host;
    log(1, "Posture engine: checking this device against the policy");
    cJSON_AddItemToObject(reply, "policy", request ? request : cJSON_CreateString(policy));
    device = cJSON_AddObjectToObject(reply, "device");
    if (uname(&host) == 0) {
        cJSON_AddStringToObject(device, "os", host.sysname);
        cJSON_AddStringToObject(device, "release", host.release);
        cJSON_AddStringToObject(device, "architecture", host.machine);
    }
    return finish(reply, start);
}

char *GetIdentityParameters(const char *policy, LogCallback log)
{
    double start = now_ms();
    cJSON *reply = cJSON_CreateObject(), *request = cJSON_Parse(policy);
    cJSON *params = cJSON_DetachItemFromObject(request, "identity_params");
    char host_name[256] = "", machine_id[64] = "";
    FILE *file = fopen("/etc/machine-id", "r");
    log(1, "Posture engine: collecting identity parameters");
    cJSON_AddItemToObject(reply, "identity_params", params ? params : cJSON_CreateNull());
    cJSON_Delete(request);
    gethostname(host_name, sizeof host_name - 1);
    if (file) {
        if (fscanf(file, "%63s", machine_id) != 1)
            machine_id[0] = '\0';
        fclose(file);
    }
    cJSON_AddStringToObject(reply, "host_name", host_name);
    cJSON_AddStringToObject(reply, "machine_id", machine_id);
    return finish(reply, start);
}
