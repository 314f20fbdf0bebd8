/*
 * Stand-in for the game's native player (libTellaRel.so): the back end of the internal calls that
 * ColossalFramework declares in PlatformService, Achievements, Achievement, Cloud, Workshop and
 * Clipboard. Preload() registers them with mono; mono's embedding functions resolve from the
 * running mono process, so the library is not linked against libmono.
 *
 * They are registered as raw internal calls (mono_dangerous_add_raw_internal_call, the variant of
 * mono_add_internal_call that keeps the thread in managed mode): they build managed objects, raise
 * exceptions and invoke managed methods, which under mono's default hybrid suspend aborts from a
 * call registered by mono_add_internal_call (that one runs in the GC-safe state). None of them
 * blocks for long.
 *
 * Environment: TELLAREL_USER_ID and TELLAREL_PERSONA_NAME give the signed-in user (defaults 1 and
 * "Player"); TELLAREL_CLOUD is the folder that holds the cloud files (default "cloud" under the
 * working directory).
 */
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/exception.h>
#include <mono/metadata/loader.h>
#include <mono/metadata/object.h>
#include <dirent.h>
#include <errno.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define NS "ColossalFramework.PlatformServices"
#define CLOUD_QUOTA (100 * 1024 * 1024)
#define INVALID_HANDLE UINT64_MAX
#define MAX_STREAMS 16

/* ---- mono helpers ---- */

static MonoImage *s_Image;

static MonoClass *cf_class(const char *ns, const char *name)
{
	if (!s_Image) {
		MonoAssemblyName *aname = mono_assembly_name_new("ColossalFramework");
		s_Image = mono_assembly_get_image(mono_assembly_loaded(aname));
		mono_assembly_name_free(aname);
	}
	return mono_class_from_name(s_Image, ns, name);
}

static MonoString *new_string(const char *s)
{
	return mono_string_new(mono_domain_get(), s ? s : "");
}

/* A malloc'd UTF-8 copy, NULL for a null string. */
static char *utf8(MonoString *s)
{
	char *m, *r;
	if (!s)
		return NULL;
	m = mono_string_to_utf8(s);
	r = strdup(m);
	mono_free(m);
	return r;
}

static void replace(char **slot, char *value)
{
	free(*slot);
	*slot = value;
}

/* ---- session ---- */

static int s_Active;
static uint32_t s_AppID;
static uint64_t s_UserID;
static char *s_PersonaName;
static char s_LastCall[512];

enum { EV_INIT, EV_ACHIEVEMENTS, EV_COUNT };
static const char *const kTriggers[EV_COUNT] = { "TriggerPlatformServiceInitEvent", "TriggerRefreshAchievementsEvent" };
static int s_Queue[64];
static int s_Queued;

static void queue_event(int ev)
{
	if (s_Queued < (int)(sizeof(s_Queue) / sizeof(s_Queue[0])))
		s_Queue[s_Queued++] = ev;
}

/* Services answer only in a session: otherwise they raise PlatformServiceNotRunningException. */
static void need_session(void)
{
	if (!s_Active) {
		cf_class(NS, "PlatformService");
		mono_raise_exception(mono_exception_from_name(s_Image, NS, "PlatformServiceNotRunningException"));
	}
}

/* Calls that change nothing visible leave their trace here for TellaRel_LastCall. */
static void record(const char *fmt, ...)
{
	va_list ap;
	va_start(ap, fmt);
	vsnprintf(s_LastCall, sizeof(s_LastCall), fmt, ap);
	va_end(ap);
}

static void record_string(const char *call, MonoString *arg)
{
	char *s = utf8(arg);
	record("%s(%s)", call, s ? s : "");
	free(s);
}

const char *TellaRel_LastCall(void)
{
	return s_LastCall;
}

static int32_t ps_get_apiBackend(void) { return 0; }
static int32_t ps_get_platformType(void) { return 0; }
static MonoBoolean ps_get_active(void) { return s_Active; }
static MonoBoolean ps_get_loggedOn(void) { return s_Active; }
static uint64_t ps_get_userID(void) { need_session(); return s_UserID; }
static uint32_t ps_get_appID(void) { need_session(); return s_AppID; }
static MonoString *ps_get_personaName(void) { need_session(); return new_string(s_PersonaName); }
static void ps_set_personaName(MonoString *name) { need_session(); replace(&s_PersonaName, utf8(name)); }
static int32_t ps_get_personaState(void) { need_session(); return 1; /* Online */ }

static MonoBoolean ps_Initialize(uint32_t appID)
{
	const char *id = getenv("TELLAREL_USER_ID");
	const char *name = getenv("TELLAREL_PERSONA_NAME");
	s_UserID = id && *id ? strtoull(id, NULL, 10) : 1;
	replace(&s_PersonaName, strdup(name && *name ? name : "Player"));
	s_AppID = appID;
	s_Active = 1;
	queue_event(EV_INIT);
	return 1;
}

/* Calls the library's method by name on obj (NULL for a static one); its exception goes on to the caller. */
static MonoObject *cf_invoke(MonoClass *klass, const char *method, MonoObject *obj)
{
	MonoObject *exc = NULL;
	MonoObject *result = mono_runtime_invoke(mono_class_get_method_from_name(klass, method, 0), obj, NULL, &exc);
	if (exc)
		mono_raise_exception((MonoException *)exc);
	return result;
}

/* Ends the session: the service, its achievements and its cloud lose their handlers. */
static void ps_Release(void)
{
	MonoClass *ps = cf_class(NS, "PlatformService");
	s_Active = 0;
	s_Queued = 0;
	cf_invoke(ps, "RemoveAllEventHandlers", NULL);
	cf_invoke(cf_class(NS, "Achievements"), "RemoveAllEventHandlers", cf_invoke(ps, "get_achievements", NULL));
	cf_invoke(cf_class(NS, "Cloud"), "RemoveAllEventHandlers", cf_invoke(ps, "get_cloud", NULL));
}

/* Delivers the queued events in order; a handler's exception goes on to the caller. */
static void ps_RunCallbacks(void)
{
	while (s_Queued > 0) {
		int ev = s_Queue[0];
		memmove(s_Queue, s_Queue + 1, --s_Queued * sizeof(s_Queue[0]));
		cf_invoke(cf_class(NS, "PlatformService"), kTriggers[ev], NULL);
	}
}

/* Controller and haptics: no controller is connected. */
static void ps_ActivateActionSet(MonoString *s) { record_string("ActivateActionSet", s); }
static void ps_RegisterDigitalInput(MonoString *s) { record_string("RegisterDigitalInput", s); }
static void ps_RegisterAnalogInput(MonoString *s) { record_string("RegisterAnalogInput", s); }
static MonoBoolean ps_ShowGamepadTextInput(int32_t mode, int32_t lineMode, MonoString *text, int32_t charMax, MonoString *defaultText)
{
	record_string("ShowGamepadTextInput", text);
	return 0;
}
static MonoString *ps_GetGamepadTextInput(void) { return new_string(""); }
static void ps_TriggerHapticPulse(int32_t pad, uint16_t duration) { record("TriggerHapticPulse(%d, %u)", pad, duration); }
static MonoBoolean ps_GetDigitalAction(int32_t idx) { return 0; }
static float ps_GetAnalogAction(int32_t idx) { return 0; }
static MonoArray *ps_GetDigitalGlyphsAction(int32_t idx)
{
	return mono_array_new(mono_domain_get(), cf_class(NS, "ControllerActionOrigin"), 0);
}
static MonoBoolean ps_IsControllerConnected(void) { return 0; }

/* Overlay and rich presence: accepted, nothing shows. */
static void ps_ActivateGameOverlay(MonoString *dialog) { need_session(); record_string("ActivateGameOverlay", dialog); }
static void ps_ActivateGameOverlayToUser(MonoString *option, MonoObject *friend) { need_session(); record_string("ActivateGameOverlayToUser", option); }
static void ps_ActivateGameOverlayToWebPage(MonoString *url) { need_session(); record_string("ActivateGameOverlayToWebPage", url); }
static void ps_ActivateGameOverlayToWorkshopItem(uint64_t id) { need_session(); record("ActivateGameOverlayToWorkshopItem(%llu)", (unsigned long long)id); }
static void ps_ActivateGameOverlayToStore(uint32_t appID, int32_t flag) { need_session(); record("ActivateGameOverlayToStore(%u, %d)", appID, flag); }
static MonoBoolean ps_IsOverlayEnabled(void) { need_session(); return 0; }
static void ps_SetOverlayNotificationPosition(int32_t pos) { need_session(); record("SetOverlayNotificationPosition(%d)", pos); }
static void ps_SetRichPresence(MonoString *message) { need_session(); record_string("SetRichPresence", message); }
static void ps_SetRichPresenceVisibility(MonoBoolean visible) { need_session(); record("SetRichPresenceVisibility(%d)", visible); }
static MonoString *ps_DirtyWordsFilter(MonoString *words, MonoBoolean replaceSensitive) { need_session(); return words; }
static MonoString *ps_GetPlatformLanguageOverride(void) { need_session(); return new_string(""); }

/* Store: nothing is owned, installed or bought; auth tickets are refused (handle 0). */
static MonoBoolean ps_IsDLCStateReady(void) { need_session(); return 1; }
static MonoBoolean ps_StoreAnswer(uint32_t appid) { need_session(); return 0; }
static int32_t ps_GetDlcCount(void) { need_session(); return 0; }
static uint32_t ps_GetEarliestPurchaseUnixTime(uint32_t appid) { need_session(); return 0; }
static void ps_RegisterDlcIdMapping(uint32_t appID, MonoString *tag) { need_session(); record_string("RegisterDlcIdMapping", tag); }
static uint32_t ps_RequestAuthTicket(void) { need_session(); return 0; }

/* ---- achievements, kept in memory ---- */

typedef struct { char *id; char *name; int achieved; } AchievementEntry;
static AchievementEntry *s_Achievements;
static int s_AchievementCount;

static AchievementEntry *find_achievement(const char *id)
{
	int i;
	for (i = 0; id && i < s_AchievementCount; i++)
		if (strcmp(s_Achievements[i].id, id) == 0)
			return &s_Achievements[i];
	return NULL;
}

static MonoObject *new_achievement(const char *id)
{
	MonoClass *klass = cf_class(NS, "Achievement");
	MonoObject *obj = mono_object_new(mono_domain_get(), klass);
	mono_field_set_value(obj, mono_class_get_field_from_name(klass, "m_ID"), new_string(id));
	return obj;
}

static void ach_RegisterAchievement(MonoObject *self, MonoString *id, MonoString *displayName)
{
	need_session();
	char *key = utf8(id);
	AchievementEntry *e;
	e = find_achievement(key);
	if (e) {
		free(key);
	} else {
		s_Achievements = realloc(s_Achievements, (s_AchievementCount + 1) * sizeof(*e));
		e = &s_Achievements[s_AchievementCount++];
		e->id = key;
		e->name = NULL;
		e->achieved = 0;
	}
	replace(&e->name, utf8(displayName));
}

static MonoObject *ach_Get(MonoObject *self, MonoString *id)
{
	need_session();
	char *key = utf8(id);
	AchievementEntry *e;
	e = find_achievement(key);
	free(key);
	return e ? new_achievement(e->id) : NULL;
}

static MonoObject *ach_GetByID(MonoObject *self, int32_t i)
{
	need_session();
	return i >= 0 && i < s_AchievementCount ? new_achievement(s_Achievements[i].id) : NULL;
}

static int32_t ach_get_count(MonoObject *self) { need_session(); return s_AchievementCount; }
static void ach_RequestStatus(MonoObject *self) { need_session(); queue_event(EV_ACHIEVEMENTS); }

static AchievementEntry *achievement_of(MonoObject *self)
{
	MonoString *id = NULL;
	char *key;
	AchievementEntry *e;
	need_session();
	mono_field_get_value(self, mono_class_get_field_from_name(mono_object_get_class(self), "m_ID"), &id);
	key = utf8(id);
	e = find_achievement(key);
	free(key);
	return e;
}

static MonoBoolean a_get_achieved(MonoObject *self) { AchievementEntry *e = achievement_of(self); return e && e->achieved; }
static void a_Unlock(MonoObject *self) { AchievementEntry *e = achievement_of(self); if (e) e->achieved = 1; }
static void a_Clear(MonoObject *self) { AchievementEntry *e = achievement_of(self); if (e) e->achieved = 0; }

/* ---- cloud: files in a folder ---- */

static int s_CloudEnabled = 1;
static char **s_Forgotten;	/* names taken off the cloud but kept locally */
static int s_ForgottenCount;

static const char *cloud_dir(void)
{
	const char *dir = getenv("TELLAREL_CLOUD");
	return dir && *dir ? dir : "cloud";
}

static char *cloud_path(const char *name)
{
	size_t n = strlen(cloud_dir()) + strlen(name) + 2;
	char *p = malloc(n);
	snprintf(p, n, "%s/%s", cloud_dir(), name);
	return p;
}

/* stat of a stored file by managed name; 0 when it exists as a regular file. */
static int cloud_stat(MonoString *filename, struct stat *st)
{
	char *name = utf8(filename), *path = cloud_path(name);
	int r = stat(path, st) == 0 && S_ISREG(st->st_mode) ? 0 : -1;
	free(name);
	free(path);
	return r;
}

static int forgotten_index(const char *name)
{
	int i;
	for (i = 0; i < s_ForgottenCount; i++)
		if (strcmp(s_Forgotten[i], name) == 0)
			return i;
	return -1;
}

static void unforget(const char *name)
{
	int i = forgotten_index(name);
	if (i >= 0) {
		free(s_Forgotten[i]);
		s_Forgotten[i] = s_Forgotten[--s_ForgottenCount];
	}
}

static int regular_file(const struct dirent *d)
{
	return d->d_type == DT_REG;
}

/* The stored files in name order; the caller frees the list. */
static int cloud_list(struct dirent ***list)
{
	int n = scandir(cloud_dir(), list, regular_file, alphasort);
	return n < 0 ? 0 : n;
}

static void free_list(struct dirent **list, int n)
{
	while (n-- > 0)
		free(list[n]);
	free(list);
}

static int64_t cloud_used(void)
{
	struct dirent **list;
	int i, n = cloud_list(&list);
	int64_t used = 0;
	for (i = 0; i < n; i++) {
		char *path = cloud_path(list[i]->d_name);
		struct stat st;
		if (stat(path, &st) == 0)
			used += st.st_size;
		free(path);
	}
	free_list(list, n);
	return used;
}

/* Writes a whole file if it fits in the quota (its old size counting as free). */
static int cloud_write(const char *name, const void *data, size_t len)
{
	char *path = cloud_path(name);
	struct stat st;
	int64_t old = stat(path, &st) == 0 ? st.st_size : 0;
	FILE *f = NULL;
	int ok = 0;
	mkdir(cloud_dir(), 0777);
	if (cloud_used() - old + (int64_t)len <= CLOUD_QUOTA && (f = fopen(path, "wb")) != NULL)
		ok = fwrite(data, 1, len, f) == len;
	if (f && fclose(f) != 0)
		ok = 0;
	if (ok)
		unforget(name);
	free(path);
	return ok;
}

static MonoBoolean cl_get_enabled(MonoObject *self) { need_session(); return s_CloudEnabled; }
static void cl_set_enabled(MonoObject *self, MonoBoolean value) { need_session(); s_CloudEnabled = value; }
static int32_t cl_get_totalQuota(MonoObject *self) { need_session(); return CLOUD_QUOTA; }
static int32_t cl_get_usedQuota(MonoObject *self) { need_session(); return (int32_t)cloud_used(); }
static int32_t cl_get_availableQuota(MonoObject *self) { need_session(); return CLOUD_QUOTA - (int32_t)cloud_used(); }

static int32_t cl_get_fileCount(MonoObject *self)
{
	struct dirent **list;
	int n;
	need_session();
	n = cloud_list(&list);
	free_list(list, n);
	return n;
}

static MonoString *cl_GetNameByID(MonoObject *self, int32_t i)
{
	struct dirent **list;
	int n;
	MonoString *r = NULL;
	need_session();
	n = cloud_list(&list);
	if (i >= 0 && i < n)
		r = new_string(list[i]->d_name);
	free_list(list, n);
	return r;
}

static int32_t cl_GetSizeByID(MonoObject *self, int32_t i)
{
	struct dirent **list;
	int n, size = -1;
	need_session();
	n = cloud_list(&list);
	if (i >= 0 && i < n) {
		char *path = cloud_path(list[i]->d_name);
		struct stat st;
		if (stat(path, &st) == 0)
			size = (int)st.st_size;
		free(path);
	}
	free_list(list, n);
	return size;
}

static MonoBoolean cl_WriteAllBytes(MonoObject *self, MonoString *filename, MonoArray *data)
{
	need_session();
	char *name = utf8(filename);
	int ok;
	ok = cloud_write(name, mono_array_addr(data, char, 0), mono_array_length(data));
	free(name);
	return ok;
}

static MonoArray *cl_ReadAllBytes(MonoObject *self, MonoString *filename)
{
	need_session();
	char *name = utf8(filename), *path = cloud_path(name);
	FILE *f;
	struct stat st;
	MonoArray *r = NULL;
	if ((f = fopen(path, "rb")) != NULL) {
		if (fstat(fileno(f), &st) == 0 && S_ISREG(st.st_mode)) {
			r = mono_array_new(mono_domain_get(), mono_get_byte_class(), st.st_size);
			if (st.st_size > 0 && fread(mono_array_addr(r, char, 0), 1, st.st_size, f) != (size_t)st.st_size)
				r = NULL;
		}
		fclose(f);
	}
	free(name);
	free(path);
	return r;
}

static MonoBoolean cl_Exists(MonoObject *self, MonoString *filename)
{
	struct stat st;
	need_session();
	return cloud_stat(filename, &st) == 0;
}

static MonoBoolean cl_Persisted(MonoObject *self, MonoString *filename)
{
	need_session();
	struct stat st;
	char *name = utf8(filename);
	int r;
	r = cloud_stat(filename, &st) == 0 && forgotten_index(name) < 0;
	free(name);
	return r;
}

static MonoBoolean cl_Forget(MonoObject *self, MonoString *filename)
{
	struct stat st;
	char *name;
	need_session();
	if (cloud_stat(filename, &st) != 0)
		return 0;
	name = utf8(filename);
	if (forgotten_index(name) < 0) {
		s_Forgotten = realloc(s_Forgotten, (s_ForgottenCount + 1) * sizeof(char *));
		s_Forgotten[s_ForgottenCount++] = name;
	} else {
		free(name);
	}
	return 1;
}

static MonoBoolean cl_Delete(MonoObject *self, MonoString *filename)
{
	need_session();
	char *name = utf8(filename), *path = cloud_path(name);
	int ok;
	ok = unlink(path) == 0;
	if (ok)
		unforget(name);
	free(name);
	free(path);
	return ok;
}

static int32_t cl_GetSize(MonoObject *self, MonoString *filename)
{
	struct stat st;
	need_session();
	return cloud_stat(filename, &st) == 0 ? (int32_t)st.st_size : -1;
}

static int64_t cl_GetUnixTimeStamp(MonoObject *self, MonoString *filename)
{
	struct stat st;
	need_session();
	return cloud_stat(filename, &st) == 0 ? (int64_t)st.st_mtime : 0;
}

/* Write streams gather their bytes in memory; Close stores the file, Cancel drops it. */
typedef struct { char *name; unsigned char *data; size_t length; } CloudStreamEntry;
static CloudStreamEntry s_Streams[MAX_STREAMS];

static CloudStreamEntry *stream_of(uint64_t handle)
{
	return handle < MAX_STREAMS && s_Streams[handle].name ? &s_Streams[handle] : NULL;
}

static void stream_free(CloudStreamEntry *s)
{
	free(s->name);
	free(s->data);
	memset(s, 0, sizeof(*s));
}

static uint64_t cl_WriteStreamOpen(MonoObject *self, MonoString *filename)
{
	uint64_t h;
	need_session();
	for (h = 0; h < MAX_STREAMS; h++) {
		if (!s_Streams[h].name) {
			s_Streams[h].name = utf8(filename);
			return h;
		}
	}
	return INVALID_HANDLE;
}

static MonoBoolean cl_WriteStreamWrite(MonoObject *self, uint64_t handle, MonoArray *data, int32_t offset, int32_t count)
{
	CloudStreamEntry *s;
	unsigned char *grown;
	need_session();
	s = stream_of(handle);
	if (!s || offset < 0 || count < 0 || (uintptr_t)offset + count > mono_array_length(data))
		return 0;
	if (!(grown = realloc(s->data, s->length + count + 1)))
		return 0;
	s->data = grown;
	memcpy(s->data + s->length, mono_array_addr(data, char, offset), count);
	s->length += count;
	return 1;
}

static MonoBoolean cl_WriteStreamClose(MonoObject *self, uint64_t handle)
{
	CloudStreamEntry *s;
	int ok;
	need_session();
	if (!(s = stream_of(handle)))
		return 0;
	ok = cloud_write(s->name, s->data ? (void *)s->data : (void *)"", s->length);
	stream_free(s);
	return ok;
}

static MonoBoolean cl_WriteStreamCancel(MonoObject *self, uint64_t handle)
{
	CloudStreamEntry *s;
	need_session();
	if (!(s = stream_of(handle)))
		return 0;
	stream_free(s);
	return 1;
}

/* ---- workshop: nothing is subscribed ---- */

static MonoString *ws_GetSubscribedItemPath(MonoObject *self, uint64_t id) { need_session(); return new_string(""); }

/* ---- clipboard, kept in memory ---- */

static char *s_ClipText;
static char **s_ClipFiles;
static int s_ClipFileCount;

static MonoString *clip_get_text(void) { return new_string(s_ClipText); }
static void clip_set_text(MonoString *text) { replace(&s_ClipText, utf8(text)); }

static MonoArray *clip_get_files(void)
{
	MonoArray *r = mono_array_new(mono_domain_get(), mono_get_string_class(), s_ClipFileCount);
	int i;
	for (i = 0; i < s_ClipFileCount; i++)
		mono_array_setref(r, i, new_string(s_ClipFiles[i]));
	return r;
}

static void clip_set_files(MonoArray *files)
{
	int i, n = files ? (int)mono_array_length(files) : 0;
	while (s_ClipFileCount > 0)
		free(s_ClipFiles[--s_ClipFileCount]);
	s_ClipFiles = realloc(s_ClipFiles, (n + 1) * sizeof(char *));
	for (i = 0; i < n; i++)
		s_ClipFiles[i] = utf8(mono_array_get(files, MonoString *, i));
	s_ClipFileCount = n;
}

/* ---- registration ---- */

#define PS NS ".PlatformService::"
#define ACHS NS ".Achievements::"
#define CLOUD NS ".Cloud::"

static const struct { const char *name; const void *fn; } kCalls[] = {
	{ PS "get_apiBackend", ps_get_apiBackend },
	{ PS "get_platformType", ps_get_platformType },
	{ PS "get_active", ps_get_active },
	{ PS "get_loggedOn", ps_get_loggedOn },
	{ PS "get_userID", ps_get_userID },
	{ PS "get_appID", ps_get_appID },
	{ PS "get_personaName", ps_get_personaName },
	{ PS "set_personaName", ps_set_personaName },
	{ PS "get_personaState", ps_get_personaState },
	{ PS "ActivateActionSet", ps_ActivateActionSet },
	{ PS "RegisterDigitalInput", ps_RegisterDigitalInput },
	{ PS "RegisterAnalogInput", ps_RegisterAnalogInput },
	{ PS "ShowGamepadTextInput", ps_ShowGamepadTextInput },
	{ PS "GetGamepadTextInput", ps_GetGamepadTextInput },
	{ PS "TriggerHapticPulse", ps_TriggerHapticPulse },
	{ PS "GetDigitalAction", ps_GetDigitalAction },
	{ PS "GetDigitalActionDown", ps_GetDigitalAction },
	{ PS "GetDigitalActionUp", ps_GetDigitalAction },
	{ PS "GetAnalogActionX", ps_GetAnalogAction },
	{ PS "GetAnalogActionY", ps_GetAnalogAction },
	{ PS "GetDigitalGlyphsAction", ps_GetDigitalGlyphsAction },
	{ PS "IsControllerConnected", ps_IsControllerConnected },
	{ PS "IsDLCStateReady", ps_IsDLCStateReady },
	{ PS "Initialize", ps_Initialize },
	{ PS "Release", ps_Release },
	{ PS "RunCallbacks", ps_RunCallbacks },
	{ PS "ActivateGameOverlay", ps_ActivateGameOverlay },
	{ PS "ActivateGameOverlayToUser", ps_ActivateGameOverlayToUser },
	{ PS "ActivateGameOverlayToWebPage", ps_ActivateGameOverlayToWebPage },
	{ PS "ActivateGameOverlayToWorkshopItem", ps_ActivateGameOverlayToWorkshopItem },
	{ PS "ActivateGameOverlayToStore", ps_ActivateGameOverlayToStore },
	{ PS "IsOverlayEnabled", ps_IsOverlayEnabled },
	{ PS "SetOverlayNotificationPosition", ps_SetOverlayNotificationPosition },
	{ PS "IsDlcInstalled", ps_StoreAnswer },
	{ PS "IsAppOwned", ps_StoreAnswer },
	{ PS "IsDlcAvailable", ps_StoreAnswer },
	{ PS "GetDlcCount", ps_GetDlcCount },
	{ PS "DirtyWordsFilter", ps_DirtyWordsFilter },
	{ PS "SetRichPresence", ps_SetRichPresence },
	{ PS "SetRichPresenceVisibility", ps_SetRichPresenceVisibility },
	{ PS "GetEarliestPurchaseUnixTime", ps_GetEarliestPurchaseUnixTime },
	{ PS "GetPlatformLanguageOverride", ps_GetPlatformLanguageOverride },
	{ PS "RegisterDlcIdMapping", ps_RegisterDlcIdMapping },
	{ PS "RequestAuthTicket", ps_RequestAuthTicket },
	{ ACHS "RegisterAchievement", ach_RegisterAchievement },
	{ ACHS "Get", ach_Get },
	{ ACHS "GetByID", ach_GetByID },
	{ ACHS "get_count", ach_get_count },
	{ ACHS "RequestStatus", ach_RequestStatus },
	{ NS ".Achievement::get_achieved", a_get_achieved },
	{ NS ".Achievement::Unlock", a_Unlock },
	{ NS ".Achievement::Clear", a_Clear },
	{ CLOUD "get_enabled", cl_get_enabled },
	{ CLOUD "set_enabled", cl_set_enabled },
	{ CLOUD "get_totalQuota", cl_get_totalQuota },
	{ CLOUD "get_availableQuota", cl_get_availableQuota },
	{ CLOUD "get_usedQuota", cl_get_usedQuota },
	{ CLOUD "get_fileCount", cl_get_fileCount },
	{ CLOUD "GetNameByID", cl_GetNameByID },
	{ CLOUD "GetSizeByID", cl_GetSizeByID },
	{ CLOUD "ICallWriteAllBytes", cl_WriteAllBytes },
	{ CLOUD "ICallReadAllBytes", cl_ReadAllBytes },
	{ CLOUD "ICallForget", cl_Forget },
	{ CLOUD "ICallDelete", cl_Delete },
	{ CLOUD "ICallExists", cl_Exists },
	{ CLOUD "ICallPersisted", cl_Persisted },
	{ CLOUD "ICallGetSize", cl_GetSize },
	{ CLOUD "ICallGetUnixTimeStamp", cl_GetUnixTimeStamp },
	{ CLOUD "ICallWriteStreamOpen", cl_WriteStreamOpen },
	{ CLOUD "ICallWriteStreamWrite", cl_WriteStreamWrite },
	{ CLOUD "ICallWriteStreamClose", cl_WriteStreamClose },
	{ CLOUD "ICallWriteStreamCancel", cl_WriteStreamCancel },
	{ NS ".Workshop::GetSubscribedItemPath", ws_GetSubscribedItemPath },
	{ "ColossalFramework.Clipboard::get_text", clip_get_text },
	{ "ColossalFramework.Clipboard::set_text", clip_set_text },
	{ "ColossalFramework.Clipboard::get_files", clip_get_files },
	{ "ColossalFramework.Clipboard::set_files", clip_set_files },
};

/* The player's runtime hands programs it starts the system's own search paths as SYSTEM_PATH and
   SYSTEM_LD_LIBRARY_PATH (Utils.OpenInLinuxFileBrowser runs its opener with them); here they are the
   process's own. */
static void system_path(const char *name, const char *from)
{
	const char *value = getenv(from);
	setenv(name, value ? value : "", 0);
}

void Preload(void)
{
	size_t i;
	system_path("SYSTEM_PATH", "PATH");
	system_path("SYSTEM_LD_LIBRARY_PATH", "LD_LIBRARY_PATH");
	for (i = 0; i < sizeof(kCalls) / sizeof(kCalls[0]); i++)
		mono_dangerous_add_raw_internal_call(kCalls[i].name, kCalls[i].fn);
}
