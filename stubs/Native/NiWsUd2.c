/*
 * STAND-IN for the update server's query library (NiWsUd2.dll) and for the update server behind it,
 * which cannot be had here. Built as libNiWsUd2.so, which Mono loads for "NiWsUd2.dll".
 *
 * The server's data is a text file, read afresh at each submit, whose path the environment
 * variable PRIRORIO_UPDATE_SERVER_DATA gives (default: UpdateServerData.txt beside this library).
 * Without the file the server cannot be reached and a submit fails. In the file, '#' starts a
 * comment line; "@serverStatus = N" sets the status code of the answers (default 0); every other
 * "tag = value" line is a tag of the next update record, whose <update>...</update> XML follows on
 * its own lines, as UpdateCatalog and EngineUpdate read it.
 *
 * A query is a tree of AND/OR groups holding terms (tag equals value) and text comparisons; a
 * submit evaluates it against the tags of every record and answers
 * <packet><header><server><status code="N"/></server></header><body>...</body></packet>
 * with the XML of each matching record.
 */
#define _GNU_SOURCE
#include "StubData.h"
#include <strings.h>

#define WS_SUCCESS 0
#define WS_REQUEST_INACTIVE 1073745921
#define WS_ERROR_NO_SERVER (-1)
#define WS_ERROR_BAD_HANDLE (-2)
#define MAX_PIPELINES 64
#define RESULT_CAPACITY 999999

enum { NODE_GROUP, NODE_TERM, NODE_TEXT };
enum { GROUP_AND = 0, GROUP_OR = 1 };
enum { CMP_EQ, CMP_NE, CMP_CONTAINS, CMP_GT, CMP_GE, CMP_LT, CMP_LE };

typedef struct Node {
    int kind, op, caseSensitive;
    char *tag, *value;
    struct Node *children, *next, *parent;
} Node;

typedef struct {
    int open, submitted;
    Node *root, *current;
    char *result;
} Pipeline;

typedef struct Record {
    char **tags, **values;
    int count;
    char *xml;
    struct Record *next;
} Record;

static Pipeline pipelines[MAX_PIPELINES];

static Pipeline *get(int handle)
{
    if (handle < 1 || handle >= MAX_PIPELINES || !pipelines[handle].open)
        return NULL;
    return &pipelines[handle];
}

static void free_node(Node *node)
{
    while (node) {
        Node *next = node->next;
        free_node(node->children);
        free(node->tag);
        free(node->value);
        free(node);
        node = next;
    }
}

static void reset(Pipeline *p)
{
    free_node(p->root);
    free(p->result);
    p->root = p->current = NULL;
    p->result = NULL;
    p->submitted = 0;
}

static Node *add_node(Pipeline *p, int kind)
{
    Node *node = calloc(1, sizeof(Node));
    node->kind = kind;
    if (!p->current) {
        /* A term outside any group belongs to an implicit AND group. */
        if (!p->root) {
            p->root = calloc(1, sizeof(Node));
            p->root->kind = NODE_GROUP;
            p->root->op = GROUP_AND;
        }
        p->current = p->root;
    }
    node->parent = p->current;
    Node **last = &p->current->children;
    while (*last)
        last = &(*last)->next;
    *last = node;
    return node;
}

/* --- the server's data --- */

static char *append(char *text, const char *more)
{
    size_t length = text ? strlen(text) : 0;
    text = realloc(text, length + strlen(more) + 1);
    strcpy(text + length, more);
    return text;
}

static void free_records(Record *record)
{
    while (record) {
        Record *next = record->next;
        for (int i = 0; i < record->count; i++) {
            free(record->tags[i]);
            free(record->values[i]);
        }
        free(record->tags);
        free(record->values);
        free(record->xml);
        free(record);
        record = next;
    }
}

/* Returns 0 when the file cannot be read. */
static int read_data(Record **records, int *status)
{
    FILE *file = fopen(data_path("PRIRORIO_UPDATE_SERVER_DATA", "UpdateServerData.txt"), "r");
    if (!file)
        return 0;
    *records = NULL;
    *status = 0;
    Record **tail = records, *pending = NULL;
    char line[8192];
    int inXml = 0;
    while (fgets(line, sizeof line, file)) {
        char *text = trim(line);
        if (!pending)
            pending = calloc(1, sizeof(Record));
        if (inXml || strncmp(text, "<update", 7) == 0) {
            inXml = 1;
            pending->xml = append(append(pending->xml, text), "\n");
            if (strstr(text, "</update>")) {
                inXml = 0;
                *tail = pending;
                tail = &pending->next;
                pending = NULL;
            }
            continue;
        }
        char *equals = strchr(text, '=');
        if (*text == '#' || !equals)
            continue;
        *equals = '\0';
        char *tag = trim(text), *value = trim(equals + 1);
        if (strcmp(tag, "@serverStatus") == 0) {
            *status = atoi(value);
            continue;
        }
        pending->tags = realloc(pending->tags, (pending->count + 1) * sizeof(char *));
        pending->values = realloc(pending->values, (pending->count + 1) * sizeof(char *));
        pending->tags[pending->count] = strdup(tag);
        pending->values[pending->count++] = strdup(value);
    }
    free_records(pending);
    fclose(file);
    return 1;
}

static const char *tag_value(const Record *record, const char *tag)
{
    for (int i = 0; i < record->count; i++)
        if (strcmp(record->tags[i], tag) == 0)
            return record->values[i];
    return "";
}

/* --- evaluating a query --- */

static int is_version(const char *s)
{
    if (!isdigit((unsigned char)*s))
        return 0;
    for (; *s; s++)
        if (!isdigit((unsigned char)*s) && *s != '.')
            return 0;
    return 1;
}

/* Version strings compare part by part as numbers, a missing part counting as 0. */
static int compare_versions(const char *a, const char *b)
{
    while (*a || *b) {
        long x = strtol(a, (char **)&a, 10), y = strtol(b, (char **)&b, 10);
        if (x != y)
            return x < y ? -1 : 1;
        if (*a == '.')
            a++;
        if (*b == '.')
            b++;
    }
    return 0;
}

static int compare(const char *a, const char *b, int caseSensitive)
{
    if (is_version(a) && is_version(b))
        return compare_versions(a, b);
    return caseSensitive ? strcmp(a, b) : strcasecmp(a, b);
}

static int matches(const Node *node, const Record *record)
{
    if (node->kind == NODE_GROUP) {
        for (const Node *child = node->children; child; child = child->next) {
            int match = matches(child, record);
            if (node->op == GROUP_OR && match)
                return 1;
            if (node->op == GROUP_AND && !match)
                return 0;
        }
        return node->op == GROUP_AND;
    }
    const char *have = tag_value(record, node->tag);
    if (node->kind == NODE_TERM)
        return strcmp(have, node->value) == 0;
    switch (node->op) {
    case CMP_EQ: return compare(have, node->value, node->caseSensitive) == 0;
    case CMP_NE: return compare(have, node->value, node->caseSensitive) != 0;
    case CMP_CONTAINS:
        return (node->caseSensitive ? strstr(have, node->value) : strcasestr(have, node->value)) != NULL;
    case CMP_GT: return compare(have, node->value, node->caseSensitive) > 0;
    case CMP_GE: return compare(have, node->value, node->caseSensitive) >= 0;
    case CMP_LT: return compare(have, node->value, node->caseSensitive) < 0;
    case CMP_LE: return compare(have, node->value, node->caseSensitive) <= 0;
    }
    return 0;
}

/* --- the entry points --- */

int WsUdOpen(const char *idString, const char *protocolVersion, const char *database,
             const char *schema, const char *language, int *pipeline)
{
    for (int i = 1; i < MAX_PIPELINES; i++) {
        if (!pipelines[i].open) {
            memset(&pipelines[i], 0, sizeof(Pipeline));
            pipelines[i].open = 1;
            *pipeline = i;
            return WS_SUCCESS;
        }
    }
    return WS_ERROR_BAD_HANDLE;
}

int WsUdClose(int pipeline)
{
    Pipeline *p = get(pipeline);
    if (!p)
        return WS_ERROR_BAD_HANDLE;
    reset(p);
    p->open = 0;
    return WS_SUCCESS;
}

int WsUdQueryOpenGroup(int pipeline, int queryType)
{
    Pipeline *p = get(pipeline);
    if (!p)
        return WS_ERROR_BAD_HANDLE;
    Node *group;
    if (!p->root) {
        group = p->root = calloc(1, sizeof(Node));
    } else {
        group = add_node(p, NODE_GROUP);
    }
    group->kind = NODE_GROUP;
    group->op = queryType;
    p->current = group;
    return WS_SUCCESS;
}

int WsUdQueryCloseGroup(int pipeline)
{
    Pipeline *p = get(pipeline);
    if (!p)
        return WS_ERROR_BAD_HANDLE;
    if (p->current)
        p->current = p->current->parent;
    return WS_SUCCESS;
}

int WsUdQueryAddTerm(int pipeline, const char *tag, const char *value)
{
    Pipeline *p = get(pipeline);
    if (!p)
        return WS_ERROR_BAD_HANDLE;
    Node *term = add_node(p, NODE_TERM);
    term->tag = strdup(tag);
    term->value = strdup(value);
    return WS_SUCCESS;
}

int WsUdQueryAddText(int pipeline, const char *tag, const char *value, int caseSensitive, int compareType)
{
    Pipeline *p = get(pipeline);
    if (!p)
        return WS_ERROR_BAD_HANDLE;
    Node *text = add_node(p, NODE_TEXT);
    text->tag = strdup(tag);
    text->value = strdup(value);
    text->caseSensitive = caseSensitive;
    text->op = compareType;
    return WS_SUCCESS;
}

int WsUdQuerySubmit(int pipeline, unsigned int maxHits, unsigned int timeout)
{
    Pipeline *p = get(pipeline);
    if (!p)
        return WS_ERROR_BAD_HANDLE;
    Record *records;
    int status;
    if (!read_data(&records, &status))
        return WS_ERROR_NO_SERVER;

    char header[128];
    snprintf(header, sizeof header, "<packet><header><server><status code=\"%d\"/></server></header><body>", status);
    free(p->result);
    p->result = append(NULL, header);
    unsigned int hits = 0;
    for (Record *record = records; record && status == 0; record = record->next) {
        if (maxHits && hits >= maxHits)
            break;
        if (!p->root || matches(p->root, record)) {
            p->result = append(p->result, record->xml);
            hits++;
        }
    }
    p->result = append(p->result, "</body></packet>");
    free_records(records);
    p->submitted = 1;
    return WS_SUCCESS;
}

int WsUdQueryCheck(int pipeline, unsigned int wait)
{
    Pipeline *p = get(pipeline);
    if (!p)
        return WS_ERROR_BAD_HANDLE;
    return p->submitted ? WS_SUCCESS : WS_REQUEST_INACTIVE;
}

int WsUdQueryCancel(int pipeline)
{
    Pipeline *p = get(pipeline);
    if (!p)
        return WS_ERROR_BAD_HANDLE;
    p->submitted = 0;
    return WS_SUCCESS;
}

int WsUdQueryReset(int pipeline)
{
    Pipeline *p = get(pipeline);
    if (!p)
        return WS_ERROR_BAD_HANDLE;
    reset(p);
    return WS_SUCCESS;
}

int WsUdQueryResult(int pipeline, char *result)
{
    Pipeline *p = get(pipeline);
    if (!p)
        return WS_ERROR_BAD_HANDLE;
    snprintf(result, RESULT_CAPACITY, "%s", p->result ? p->result : "");
    return WS_SUCCESS;
}
