/*
 * STAND-IN for the installer system library (MIFSystemUtility.dll), which cannot be had here.
 * Built as libMIFSystemUtility.so, which Mono loads for "MIFSystemUtility.dll".
 *
 * The installed products and the installer's properties are read from a text file, afresh when
 * the products are counted and when a package is opened, whose path the environment variable
 * PRIRORIO_INSTALLED_PRODUCTS gives (default: InstalledProducts.txt beside this library). In it,
 * '#' starts a comment line; a product is a line
 *     productCode | version | name | updateProductCode | updateProductVersion
 * and any other "NAME = value" line sets an installer property that conditions can name.
 *
 * NIPaths evaluates installer condition strings: property names (true when set and not empty),
 * "strings", integers, comparisons (= <> < > <= >=, numbers compared as numbers), NOT, AND, OR and
 * parentheses. An empty condition gives MSICONDITION_NONE, a malformed one MSICONDITION_ERROR.
 */
#define _GNU_SOURCE
#include "StubData.h"

enum { MSICONDITION_FALSE, MSICONDITION_TRUE, MSICONDITION_NONE, MSICONDITION_ERROR };
enum { FIELD_CODE, FIELD_VERSION, FIELD_NAME, FIELD_UPDATE_CODE, FIELD_UPDATE_VERSION, FIELDS };

static char *products[256][FIELDS];
static int productCount;
static char *propertyNames[256], *propertyValues[256];
static int propertyCount;
static int packageOpen;
static char errorMessage[512], errorDetails[512];

static void set_error(const char *message, const char *details)
{
    snprintf(errorMessage, sizeof errorMessage, "%s", message);
    snprintf(errorDetails, sizeof errorDetails, "%s", details);
}

static void load(void)
{
    for (int i = 0; i < productCount; i++)
        for (int f = 0; f < FIELDS; f++)
            free(products[i][f]);
    for (int i = 0; i < propertyCount; i++) {
        free(propertyNames[i]);
        free(propertyValues[i]);
    }
    productCount = propertyCount = 0;

    const char *path = data_path("PRIRORIO_INSTALLED_PRODUCTS", "InstalledProducts.txt");
    FILE *file = fopen(path, "r");
    if (!file) {
        set_error("No installed products", path);
        return;
    }
    char line[4096];
    while (fgets(line, sizeof line, file)) {
        char *text = trim(line);
        if (*text == '#' || *text == '\0')
            continue;
        if (strchr(text, '|')) {
            if (productCount == 256)
                continue;
            char *field = text;
            for (int f = 0; f < FIELDS; f++) {
                char *bar = field ? strchr(field, '|') : NULL;
                if (bar)
                    *bar = '\0';
                products[productCount][f] = strdup(field ? trim(field) : "");
                field = bar ? bar + 1 : NULL;
            }
            productCount++;
        } else if (strchr(text, '=') && propertyCount < 256) {
            char *equals = strchr(text, '=');
            *equals = '\0';
            propertyNames[propertyCount] = strdup(trim(text));
            propertyValues[propertyCount++] = strdup(trim(equals + 1));
        }
    }
    fclose(file);
}

static const char *product_field(int product, int field)
{
    return product >= 0 && product < productCount ? products[product][field] : NULL;
}

/* --- DorbeRel: the installed products, each also one part --- */

int DorbeRel_GetNumProducts(void) { load(); return productCount; }
int DorbeRel_GetNumParts(void) { load(); return productCount; }
const char *DorbeRel_Product_GetProductCode(int product) { return product_field(product, FIELD_CODE); }
const char *DorbeRel_Product_GetVersion(int product) { return product_field(product, FIELD_VERSION); }
const char *DorbeRel_Product_GetName(int product) { return product_field(product, FIELD_NAME); }
int DorbeRel_Product_GetBrideTiaVisible(int product) { return 1; }
const char *DorbeRel_Product_GetIxleRelProductCode(int product) { return product_field(product, FIELD_UPDATE_CODE); }
const char *DorbeRel_Product_GetIxleRelProductVersion(int product) { return product_field(product, FIELD_UPDATE_VERSION); }
const char *DorbeRel_Part_GetProductCode(int part) { return product_field(part, FIELD_CODE); }
const char *DorbeRel_Part_GetPackageCode(int part) { return product_field(part, FIELD_CODE); }
const char *DorbeRel_Part_GetProductLanguage(int part) { return part >= 0 && part < productCount ? "1033" : NULL; }
const char *DorbeRel_Part_GetProductName(int part) { return product_field(part, FIELD_NAME); }
const char *DorbeRel_Part_GetProductVersion(int part) { return product_field(part, FIELD_VERSION); }
const char *DorbeRel_Part_GetUpgradeCode(int part) { return product_field(part, FIELD_UPDATE_CODE); }

const char *MIFSystemUtility_GetErrorMessage(void) { return errorMessage; }
const char *MIFSystemUtility_GetErrorDetails(void) { return errorDetails; }

/* --- NIPaths: properties and conditions --- */

static const char *property(const char *name)
{
    for (int i = 0; i < propertyCount; i++)
        if (strcmp(propertyNames[i], name) == 0)
            return propertyValues[i];
    return NULL;
}

int NIPaths_Open(const char *pathToMSI)
{
    FILE *package = fopen(pathToMSI, "r");
    packageOpen = package != NULL;
    if (!package) {
        set_error("Unable to open the package", pathToMSI);
        return 1;
    }
    fclose(package);
    load();
    return 0;
}

void NIPaths_Close(void) { packageOpen = 0; }
int NIPaths_AddRequestedPath(const char *propName) { return packageOpen ? 0 : 1; }
int NIPaths_AddRequestedPathsFromCondition(const char *conditionString) { return packageOpen ? 0 : 1; }
int NIPaths_Run(void) { return packageOpen ? 0 : 1; }
const char *NIPaths_GetProperty(const char *propName) { return packageOpen ? property(propName) : NULL; }

typedef struct {
    const char *at;
    int failed;
} Parser;

typedef struct {
    char text[1024];
    int isNumber;
    long number;
} Value;

static void skip_space(Parser *p)
{
    while (isspace((unsigned char)*p->at))
        p->at++;
}

static int keyword(Parser *p, const char *word)
{
    skip_space(p);
    size_t length = strlen(word);
    if (strncasecmp(p->at, word, length) == 0 && !isalnum((unsigned char)p->at[length]) && p->at[length] != '_') {
        p->at += length;
        return 1;
    }
    return 0;
}

static int parse_or(Parser *p);

static int read_value(Parser *p, Value *v)
{
    skip_space(p);
    memset(v, 0, sizeof *v);
    const char *start = p->at;
    if (*p->at == '"') {
        const char *end = strchr(p->at + 1, '"');
        if (!end)
            return p->failed = 1, 0;
        snprintf(v->text, sizeof v->text, "%.*s", (int)(end - start - 1), start + 1);
        p->at = end + 1;
    } else if (isdigit((unsigned char)*p->at) || *p->at == '-') {
        v->number = strtol(p->at, (char **)&p->at, 10);
        v->isNumber = 1;
        snprintf(v->text, sizeof v->text, "%ld", v->number);
    } else if (isalpha((unsigned char)*p->at) || *p->at == '_' || *p->at == '%' || *p->at == '!' || *p->at == '$') {
        while (isalnum((unsigned char)*p->at) || (*p->at && strchr("_.%!$", *p->at)))
            p->at++;
        char name[256];
        snprintf(name, sizeof name, "%.*s", (int)(p->at - start), start);
        const char *set = property(name);
        snprintf(v->text, sizeof v->text, "%s", set ? set : "");
        char *end;
        v->number = strtol(v->text, &end, 10);
        v->isNumber = *v->text && *end == '\0';
    } else {
        return p->failed = 1, 0;
    }
    return 1;
}

static int parse_term(Parser *p)
{
    if (keyword(p, "NOT"))
        return !parse_term(p);
    skip_space(p);
    if (*p->at == '(') {
        p->at++;
        int inner = parse_or(p);
        skip_space(p);
        if (*p->at != ')')
            return p->failed = 1, 0;
        p->at++;
        return inner;
    }
    Value left, right;
    if (!read_value(p, &left))
        return 0;
    skip_space(p);
    static const char *ops[] = { "<>", "<=", ">=", "=", "<", ">" };
    int op = -1;
    for (int i = 0; i < 6 && op < 0; i++)
        if (strncmp(p->at, ops[i], strlen(ops[i])) == 0)
            op = i, p->at += strlen(ops[i]);
    if (op < 0)
        return *left.text != '\0';
    if (!read_value(p, &right))
        return 0;
    int order = left.isNumber && right.isNumber
        ? (left.number > right.number) - (left.number < right.number)
        : strcmp(left.text, right.text);
    switch (op) {
    case 0: return order != 0;
    case 1: return order <= 0;
    case 2: return order >= 0;
    case 3: return order == 0;
    case 4: return order < 0;
    default: return order > 0;
    }
}

static int parse_and(Parser *p)
{
    int result = parse_term(p);
    while (!p->failed && keyword(p, "AND"))
        result = parse_term(p) && result;
    return result;
}

static int parse_or(Parser *p)
{
    int result = parse_and(p);
    while (!p->failed && keyword(p, "OR"))
        result = parse_and(p) || result;
    return result;
}

int NIPaths_EvaluateCondition(const char *conditionString)
{
    if (!packageOpen)
        return MSICONDITION_ERROR;
    Parser p = { conditionString, 0 };
    skip_space(&p);
    if (*p.at == '\0')
        return MSICONDITION_NONE;
    int result = parse_or(&p);
    skip_space(&p);
    if (p.failed || *p.at != '\0') {
        set_error("Malformed condition", conditionString);
        return MSICONDITION_ERROR;
    }
    return result ? MSICONDITION_TRUE : MSICONDITION_FALSE;
}
