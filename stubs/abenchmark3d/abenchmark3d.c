/*
 * Stand-in for the native library abenchmark3d, with the functions that BenchmarkLib's wrappers
 * reach from BenchmarkTest and GameController. The score store is real: a table of scores by uid,
 * kept in a text file of "uid score" lines. The real test kernels are not rebuilt: every test type
 * times one short workload and reports its rate.
 */
#include <stdio.h>
#include <string.h>
#include <time.h>

#define MAX_UID 256
#define SCORE_TOTAL 115
#define FIRST_SCORE_ITEM 100

static int scores[MAX_UID];
static int present[MAX_UID];

/* Replaces the table with the scores in path; returns how many it read, 0 when there is no file. */
int galbevio_loadScores(const char *path)
{
    int uid, score, count = 0;
    FILE *f;
    memset(present, 0, sizeof(present));
    f = fopen(path, "r");
    if (f == NULL) return 0;
    while (fscanf(f, "%d %d", &uid, &score) == 2) {
        if (uid < 0 || uid >= MAX_UID) continue;
        scores[uid] = score;
        present[uid] = 1;
        count++;
    }
    fclose(f);
    return count;
}

void galbevio_saveScore(int uid, int score)
{
    if (uid < 0 || uid >= MAX_UID) return;
    scores[uid] = score;
    present[uid] = 1;
}

void galbevio_resetScores(void)
{
    memset(present, 0, sizeof(present));
}

void galbevio_writeScores(const char *path)
{
    int uid;
    FILE *f = fopen(path, "w");
    if (f == NULL) return;
    for (uid = 0; uid < MAX_UID; uid++)
        if (present[uid]) fprintf(f, "%d %d\n", uid, scores[uid]);
    fclose(f);
}

/* The total becomes the sum of the test items' scores (the uids below the score categories). */
void galbevio_finishScores(void)
{
    int uid, total = 0;
    for (uid = 0; uid < FIRST_SCORE_ITEM; uid++)
        if (present[uid]) total += scores[uid];
    galbevio_saveScore(SCORE_TOTAL, total);
}

int galbevio_saveData(const char *path, const char *data)
{
    FILE *f = fopen(path, "w");
    if (f == NULL) return -1;
    fputs(data, f);
    return fclose(f) == 0 ? 0 : -1;
}

/* Tells the launcher that the run has finished. */
void galbevio_finishCallBack(const char *path, const char *data1, const char *data2)
{
    printf("benchmark finished: %s %s %s\n", path, data1, data2);
    fflush(stdout);
}

static double seconds(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

/* Times a mixing loop for a quarter of a second; returns operations per second. */
int galbevio_benchmark(int type, const char *path)
{
    volatile unsigned int sink;
    unsigned int h = 2166136261u + (unsigned int)type;
    long ops = 0;
    int i;
    double start = seconds(), elapsed;
    (void)path;
    do {
        for (i = 0; i < 1000; i++) h = (h ^ (unsigned int)i) * 16777619u + (h >> 13);
        ops += 1000;
        elapsed = seconds() - start;
    } while (elapsed < 0.25);
    sink = h;
    (void)sink;
    return ops / elapsed > 2147483647.0 ? 2147483647 : (int)(ops / elapsed);
}
